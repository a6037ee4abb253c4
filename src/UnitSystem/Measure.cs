/*
 * Keeps a fixed catalogue of physical quantities and converts numbers between a chosen unit of a
 * quantity and its SI form. Each Measure holds an ordered list of alternative units as Dimension
 * objects, with a parallel list of their display names, and the conversions are delegated to those
 * Dimension objects. The static constructor fills 32 shared instances in a set order, and Convert
 * returns those same instances by enum tag or obtains a user-defined one from an expression. A
 * unit is always addressed by its position in a measure's list, so the ResetDefaultDimensions
 * overloads and the DayInTime constant all depend on that registration order. Default unit ids are
 * stored on the shared instances, so resetting them changes what every holder of a catalogue
 * measure sees.
 */
using System;
using System.Collections.Generic;
using BRABEREN.CommandSystem;

namespace BRABEREN.UnitSystem
{
    /// <summary>
    /// [Serializable] lets the instance fields (the two lists, the default id and the tag) take
    /// part in runtime serialization; the static catalogue belongs to the class, not to any
    /// instance's serialized state.
    /// </summary>
    [Serializable]
    public class Measure
    {
        /// <summary>
        /// Units of this measure in registration order. Every unitId passed to a method here is a
        /// position in this list, so an id outside 0..Count-1, including a negative short, makes
        /// the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        internal List<Dimension> dimensions;
        /// <summary>
        /// Display names kept parallel to dimensions: addDimension appends to both, so entry i
        /// names dimension i. getUnitList exposes this list, and DimensionSimplificat may overwrite
        /// an entry without replacing the Dimension.
        /// </summary>
        internal List<string> dimensions_names;
        /// <summary>
        /// Id into dimensions of the unit chosen as default. It is 0 on every instance until a
        /// ResetDefaultDimensions overload or the DefaultUnitId setter changes it, and nothing here
        /// checks it against the list length.
        /// </summary>
        internal short default_dimension;

        /// <summary>
        /// Identifies which catalogue entry this instance is; the static constructor is the only
        /// code here that assigns it, through the private setter below.
        /// </summary>
        internal MeasureEnum tag;
        public MeasureEnum Tag
        {
            get { return tag; }
            private set { tag = value; }
        }

        /// <summary>
        /// The setter has no range check: assigning 9 to a measure with only 4 units is accepted,
        /// and the bad id only fails later if it is used to index dimensions.
        /// </summary>
        public short DefaultUnitId
        {
            get { return default_dimension; }
            set { default_dimension = value; }
        }

        /// <summary>
        /// Equals the position of u_day in TIME, which is registered fourth after second (0),
        /// minute (1) and hour (2). Reordering the TIME registrations would make this constant name
        /// another unit.
        /// </summary>
        public const int DayInTime = 3;

        /// <summary>
        /// Converts one value given in unit unitId to SI by handing it to that unit's Dimension.
        /// For example, on LENGTH, unitId 4 selects the u_feet entry; the conversion rule itself
        /// belongs to Dimension.convertRawToSi.
        /// </summary>
        public double getSIData(double value, short unitId)
        {
            return dimensions[unitId].convertRawToSi(value);
        }

        /// <summary>
        /// The array overload returns nothing. Whatever is done to the values is done by
        /// Dimension.convertRawToSi on the array passed in, after the same id lookup as the scalar
        /// form.
        /// </summary>
        public void getSIData(double[] value, short unitId)
        {
            dimensions[unitId].convertRawToSi(value);
        }


        /// <summary>
        /// The opposite direction of getSIData: takes an SI value and asks the Dimension at unitId,
        /// the same object getSIData uses for that id, for the value in that unit.
        /// </summary>
        public double getData(double value, short unitId)
        {
            return dimensions[unitId].convertSiToRaw(value);
        }
        /// <summary>
        /// Array form of getData with no return value; like the array getSIData, it leaves the work
        /// on the array to Dimension.convertSiToRaw.
        /// </summary>
        public void getData(double[] value, short unitId)
        {
            dimensions[unitId].convertSiToRaw(value);
        }

        /// <summary>
        /// The only code that grows the two lists. It appends the unit and its Name together so
        /// their indices stay aligned, and the id a unit receives is the number of units added
        /// before it.
        /// </summary>
        internal void addDimension(Dimension dim)
        {
            dimensions.Add(dim);
            dimensions_names.Add(dim.Name);
        }

        /// <summary>
        /// Returns the internal list itself, not a copy. A caller that adds, removes or reorders
        /// names breaks the alignment with dimensions, and later DimensionSimplificat edits show
        /// through to that caller.
        /// </summary>
        public List<string> getUnitList()
        {
            return dimensions_names;
        }

        /// <summary>
        /// Gives internal callers the Dimension object for an id, with the same out-of-range
        /// behaviour as the conversion methods.
        /// </summary>
        internal Dimension getDimension(short unitId)
        {
            return dimensions[unitId];
        }

        /// <summary>
        /// Overwrites only the display name at unitId with the string Simplification returns; this
        /// method does not replace the Dimension stored at that id.
        /// </summary>
        internal void DimensionSimplificat(short unitId)
        {
            dimensions_names[unitId] = dimensions[unitId].Simplification();
        }

        #region Static defined dimensions
        /// <summary>
        /// Protected, so instances come only from this class or a subclass. It starts both lists
        /// empty, which is why each measure must receive its units through addDimension.
        /// </summary>
        protected Measure()
        {
            dimensions = new List<Dimension>();
            dimensions_names = new List<string>();
        }



        #region Static Instance dimensions
        //无量纲
        private static Measure INT2FLOAT = new Measure();

        //布尔值转浮动值
        private static Measure BOOL2FLOAT = new Measure();

        //纯小数
        private static Measure PUREFLOAT = new Measure();

        //比例系数
        private static Measure PROPORTION = new Measure();

        //时间
        private static Measure TIME = new Measure();

        //长度
        private static Measure LENGTH = new Measure();

        //面积
        private static Measure AREA = new Measure();

        //体积
        private static Measure VOLUME = new Measure();

        //储层体积
        private static Measure RESERVOIR_VOLUME = new Measure();

        //液体累计产量体积
        private static Measure VOLUME_CUM_LIQUID = new Measure();

        //气体累计产量体积
        private static Measure VOLUME_CUM_GAS = new Measure();

        //液体产量（地面）
        private static Measure FLOWRATE_SURF_LIQUID = new Measure();

        //气体产量（地面）
        private static Measure FLOWRATE_SURF_GAS = new Measure();

        //密度
        private static Measure DENSITY = new Measure();

        //聚合物密度
        private static Measure POLYMER_DENSITY = new Measure();

        //压力
        private static Measure PRESSURE = new Measure();

        //压缩系数
        private static Measure COMPRESSIBILITY = new Measure();

        //温度
        private static Measure TEMPERATURE = new Measure();

        //绝对温度
        private static Measure ABS_TEMPERATURE = new Measure();

        //粘度
        private static Measure VISCOSITY = new Measure();

        //渗透率
        private static Measure PERMEABILITY = new Measure();

        //体积系数：液相的标准的密度和液相在储层中的密度比值 （体积系数 = p[标准液相]/p[储层液相]）
        private static Measure FVF_LIQUID = new Measure();

        //体积系数：气相的标准的密度和气相在储层中的密度比值
        private static Measure FVF_GAS = new Measure();

        //溶解油气比：油中溶解范式的比值
        private static Measure GasOilRatio2Mass = new Measure();

        //气液比
        private static Measure GLR = new Measure();

        //油气比
        private static Measure LGR = new Measure();

        //重量
        private static Measure MASS = new Measure();

        //摩尔
        private static Measure MOLES = new Measure();

        //导流能力
        private static Measure TRANSMISSIBILITY = new Measure();

        //表面张力
        private static Measure SURFACETENSION = new Measure();

        //能量焓变
        private static Measure ENERGY = new Measure();

        //盐度
        private static Measure SALINITY = new Measure();
        #endregion

        #region Auto_Generated_Instance
        /// <summary>
        /// Runs once, before first use of the class and after the static field initializers have
        /// created the 32 empty instances. For each instance it sets Tag and registers units in
        /// order, and that order fixes every unit id used by ResetDefaultDimensions, DayInTime and
        /// callers.
        /// </summary>
        static Measure()
        {
            // The three measures before PROPORTION each get a single u_scalar unit, so id 0 is
            // their only valid unit id.
            INT2FLOAT.Tag = MeasureEnum.INT2FLOAT;
            INT2FLOAT.addDimension(new Dimension(new UnitNode(BasicUnit.u_scalar)));

            BOOL2FLOAT.Tag = MeasureEnum.BOOL2FLOAT;
            BOOL2FLOAT.addDimension(new Dimension(new UnitNode(BasicUnit.u_scalar)));

            PUREFLOAT.Tag = MeasureEnum.PUREFLOAT;
            PUREFLOAT.addDimension(new Dimension(new UnitNode(BasicUnit.u_scalar)));

            // PROPORTION has u_scalar at id 0 and u_pct at id 1; all three named systems in
            // ResetDefaultDimensions select id 1.
            PROPORTION.Tag = MeasureEnum.PROPORTION;
            PROPORTION.addDimension(new Dimension(new UnitNode(BasicUnit.u_scalar)));
            PROPORTION.addDimension(new Dimension(new UnitNode(BasicUnit.u_pct)));

            // TIME ids: 0 second, 1 minute, 2 hour, 3 day, 4 year.
            TIME.Tag = MeasureEnum.TIME;
            TIME.addDimension(new Dimension(new UnitNode(BasicUnit.u_second)));
            TIME.addDimension(new Dimension(new UnitNode(BasicUnit.u_minute)));
            TIME.addDimension(new Dimension(new UnitNode(BasicUnit.u_hour)));
            TIME.addDimension(new Dimension(new UnitNode(BasicUnit.u_day)));
            TIME.addDimension(new Dimension(new UnitNode(BasicUnit.u_year)));

            // LENGTH ids: 0 meter, 1 kiloMeter, 2 centiMeter, 3 milliMeter, 4 feet, 5 mile, 6
            // inch.
            LENGTH.Tag = MeasureEnum.LENGTH;
            LENGTH.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter)));
            LENGTH.addDimension(new Dimension(new UnitNode(BasicUnit.u_kiloMeter)));
            LENGTH.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter)));
            LENGTH.addDimension(new Dimension(new UnitNode(BasicUnit.u_milliMeter)));
            LENGTH.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet)));
            LENGTH.addDimension(new Dimension(new UnitNode(BasicUnit.u_mile)));
            LENGTH.addDimension(new Dimension(new UnitNode(BasicUnit.u_inch)));

            AREA.Tag = MeasureEnum.AREA;
            // The second UnitNode argument acts as an exponent on the base unit: 2 here, 3 for the
            // volumes below and -1 under COMPRESSIBILITY.
            AREA.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 2)));
            AREA.addDimension(new Dimension(new UnitNode(BasicUnit.u_kiloMeter, 2)));
            AREA.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 2)));
            AREA.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 2)));
            AREA.addDimension(new Dimension(new UnitNode(BasicUnit.u_mile, 2)));
            AREA.addDimension(new Dimension(new UnitNode(BasicUnit.u_acre)));
            AREA.addDimension(new Dimension(new UnitNode(BasicUnit.u_hectare)));

            // VOLUME and RESERVOIR_VOLUME register the same eleven units in the same order, so an
            // id names the same unit in both; for example, 7 is u_stb in each.
            VOLUME.Tag = MeasureEnum.VOLUME;
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO4CubicMeter)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO8CubicMeter)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_liter)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_mL)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_stb)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_megaStb)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_milleScf)));
            VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_megaMscf)));

            RESERVOIR_VOLUME.Tag = MeasureEnum.RESERVOIR_VOLUME;
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO4CubicMeter)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO8CubicMeter)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_liter)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_mL)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_stb)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_megaStb)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_milleScf)));
            RESERVOIR_VOLUME.addDimension(new Dimension(new UnitNode(BasicUnit.u_megaMscf)));

            // The cumulative volumes start with centiMeter cubed, not meter cubed, so their ids do
            // not line up with VOLUME. Id 6 is u_megaStb in this liquid list but u_megaMscf in the
            // gas list below.
            VOLUME_CUM_LIQUID.Tag = MeasureEnum.VOLUME_CUM_LIQUID;
            VOLUME_CUM_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            VOLUME_CUM_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            VOLUME_CUM_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO4CubicMeter)));
            VOLUME_CUM_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_liter)));
            VOLUME_CUM_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)));
            VOLUME_CUM_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_stb)));
            VOLUME_CUM_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_megaStb)));

            VOLUME_CUM_GAS.Tag = MeasureEnum.VOLUME_CUM_GAS;
            VOLUME_CUM_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            VOLUME_CUM_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            VOLUME_CUM_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO4CubicMeter)));
            VOLUME_CUM_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO8CubicMeter)));
            VOLUME_CUM_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)));
            VOLUME_CUM_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_milleScf)));
            VOLUME_CUM_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_megaMscf)));

            FLOWRATE_SURF_LIQUID.Tag = MeasureEnum.FLOWRATE_SURF_LIQUID;
            // Composite units are built with Dimension's overloaded / and * operators. The
            // resulting Dimension is what addDimension stores, and its Name becomes the list
            // entry.
            FLOWRATE_SURF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_day)));
            FLOWRATE_SURF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)) / new Dimension(new UnitNode(BasicUnit.u_hour)));
            FLOWRATE_SURF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_mL)) / new Dimension(new UnitNode(BasicUnit.u_hour)));
            FLOWRATE_SURF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)) / new Dimension(new UnitNode(BasicUnit.u_day)));
            FLOWRATE_SURF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_stb)) / new Dimension(new UnitNode(BasicUnit.u_day)));

            FLOWRATE_SURF_GAS.Tag = MeasureEnum.FLOWRATE_SURF_GAS;
            FLOWRATE_SURF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO4CubicMeter)) / new Dimension(new UnitNode(BasicUnit.u_day)));
            FLOWRATE_SURF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_day)));
            FLOWRATE_SURF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)) / new Dimension(new UnitNode(BasicUnit.u_hour)));
            FLOWRATE_SURF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_mL)) / new Dimension(new UnitNode(BasicUnit.u_hour)));
            FLOWRATE_SURF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)) / new Dimension(new UnitNode(BasicUnit.u_day)));
            FLOWRATE_SURF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_milleScf)) / new Dimension(new UnitNode(BasicUnit.u_day)));

            DENSITY.Tag = MeasureEnum.DENSITY;
            DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_kilogram)) / new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_gram)) / new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_gram)) / new Dimension(new UnitNode(BasicUnit.u_mL)));
            DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_pound)) / new Dimension(new UnitNode(BasicUnit.u_feet, 3)));
            DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_pound)) / new Dimension(new UnitNode(BasicUnit.u_stb)));

            POLYMER_DENSITY.Tag = MeasureEnum.POLYMER_DENSITY;
            // POLYMER_DENSITY repeats DENSITY's five units in the same order, yet the FIELD system
            // picks a different id for each (3 versus 4).
            POLYMER_DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_kilogram)) / new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            POLYMER_DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_gram)) / new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            POLYMER_DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_gram)) / new Dimension(new UnitNode(BasicUnit.u_mL)));
            POLYMER_DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_pound)) / new Dimension(new UnitNode(BasicUnit.u_feet, 3)));
            POLYMER_DENSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_pound)) / new Dimension(new UnitNode(BasicUnit.u_stb)));

            PRESSURE.Tag = MeasureEnum.PRESSURE;
            // The operators apply left to right, so this is (kilogram / meter) / second squared.
            // It sits at id 0, ahead of the named pressure units.
            PRESSURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_kilogram)) / new Dimension(new UnitNode(BasicUnit.u_meter)) / new Dimension(new UnitNode(BasicUnit.u_second, 2)));
            PRESSURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_megaPascal)));
            PRESSURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_bar)));
            PRESSURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_atm)));
            PRESSURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_kiloPascal)));
            PRESSURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_psia)));

            COMPRESSIBILITY.Tag = MeasureEnum.COMPRESSIBILITY;
            // COMPRESSIBILITY pairs with PRESSURE. Id 0 is the composed meter * second squared /
            // kilogram form, and ids 1-4 are megaPascal, bar, atm and psia, each to the power -1.
            // There is no kiloPascal entry, so ids 3 and 4 here correspond to PRESSURE ids 3 and
            // 5.
            COMPRESSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter)) * new Dimension(new UnitNode(BasicUnit.u_second, 2)) / new Dimension(new UnitNode(BasicUnit.u_kilogram)));
            COMPRESSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_megaPascal, -1)));
            COMPRESSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_bar, -1)));
            COMPRESSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_atm, -1)));
            COMPRESSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_psia, -1)));

            // TEMPERATURE ids are 0 Kelvin, 1 Celsius, 2 Fahrenheit, 3 Rankine. ABS_TEMPERATURE
            // keeps only Kelvin (0) and Rankine (1), so an id can name different units in the two
            // measures.
            TEMPERATURE.Tag = MeasureEnum.TEMPERATURE;
            TEMPERATURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_Kelvin)));
            TEMPERATURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_Celsius)));
            TEMPERATURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_Fahrenheit)));
            TEMPERATURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_Rankine)));

            ABS_TEMPERATURE.Tag = MeasureEnum.ABS_TEMPERATURE;
            ABS_TEMPERATURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_Kelvin)));
            ABS_TEMPERATURE.addDimension(new Dimension(new UnitNode(BasicUnit.u_Rankine)));

            // VISCOSITY has the composed kilogram / meter / second form at id 0 and u_cp at id 1;
            // all three named systems pick id 1.
            VISCOSITY.Tag = MeasureEnum.VISCOSITY;
            VISCOSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_kilogram)) / new Dimension(new UnitNode(BasicUnit.u_meter)) / new Dimension(new UnitNode(BasicUnit.u_second)));
            VISCOSITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_cp)));

            PERMEABILITY.Tag = MeasureEnum.PERMEABILITY;
            PERMEABILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 2)));
            PERMEABILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_microMeter, 2)));
            PERMEABILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_darcy)));
            PERMEABILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_milliDarcy)));

            FVF_LIQUID.Tag = MeasureEnum.FVF_LIQUID;
            // The ratio measures here and below divide a unit by itself. The exceptions are id 3
            // of FVF_GAS and LGR (stb over milleScf) and id 3 of GLR (milleScf over stb), which
            // mix two units.
            FVF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            FVF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)) / new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            FVF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_mL)) / new Dimension(new UnitNode(BasicUnit.u_mL)));
            FVF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_stb)) / new Dimension(new UnitNode(BasicUnit.u_stb)));
            FVF_LIQUID.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)) / new Dimension(new UnitNode(BasicUnit.u_feet, 3)));

            FVF_GAS.Tag = MeasureEnum.FVF_GAS;
            FVF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            FVF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)) / new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            FVF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_mL)) / new Dimension(new UnitNode(BasicUnit.u_mL)));
            FVF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_stb)) / new Dimension(new UnitNode(BasicUnit.u_milleScf)));
            FVF_GAS.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)) / new Dimension(new UnitNode(BasicUnit.u_feet, 3)));

            GasOilRatio2Mass.Tag = MeasureEnum.GasOilRatio2Mass;
            GasOilRatio2Mass.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_ton)));
            GasOilRatio2Mass.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_kilogram)));
            GasOilRatio2Mass.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)) / new Dimension(new UnitNode(BasicUnit.u_gram)));
            GasOilRatio2Mass.addDimension(new Dimension(new UnitNode(BasicUnit.u_stb)) / new Dimension(new UnitNode(BasicUnit.u_pound)));

            GLR.Tag = MeasureEnum.GLR;
            GLR.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            GLR.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)) / new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            GLR.addDimension(new Dimension(new UnitNode(BasicUnit.u_mL)) / new Dimension(new UnitNode(BasicUnit.u_mL)));
            GLR.addDimension(new Dimension(new UnitNode(BasicUnit.u_milleScf)) / new Dimension(new UnitNode(BasicUnit.u_stb)));
            GLR.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)) / new Dimension(new UnitNode(BasicUnit.u_feet, 3)));

            LGR.Tag = MeasureEnum.LGR;
            LGR.addDimension(new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            LGR.addDimension(new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)) / new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            LGR.addDimension(new Dimension(new UnitNode(BasicUnit.u_mL)) / new Dimension(new UnitNode(BasicUnit.u_mL)));
            LGR.addDimension(new Dimension(new UnitNode(BasicUnit.u_stb)) / new Dimension(new UnitNode(BasicUnit.u_milleScf)));
            LGR.addDimension(new Dimension(new UnitNode(BasicUnit.u_feet, 3)) / new Dimension(new UnitNode(BasicUnit.u_feet, 3)));


            // MASS ids: 0 kilogram, 1 ton, 2 IO4ton, 3 IO8ton, 4 gram, 5 pound.
            MASS.Tag = MeasureEnum.MASS;
            MASS.addDimension(new Dimension(new UnitNode(BasicUnit.u_kilogram)));
            MASS.addDimension(new Dimension(new UnitNode(BasicUnit.u_ton)));
            MASS.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO4ton)));
            MASS.addDimension(new Dimension(new UnitNode(BasicUnit.u_IO8ton)));
            MASS.addDimension(new Dimension(new UnitNode(BasicUnit.u_gram)));
            MASS.addDimension(new Dimension(new UnitNode(BasicUnit.u_pound)));

            MOLES.Tag = MeasureEnum.MOLES;
            MOLES.addDimension(new Dimension(new UnitNode(BasicUnit.u_mole)));
            MOLES.addDimension(new Dimension(new UnitNode(BasicUnit.u_kgMole)));
            MOLES.addDimension(new Dimension(new UnitNode(BasicUnit.u_lbMole)));


            TRANSMISSIBILITY.Tag = MeasureEnum.TRANSMISSIBILITY;
            // TRANSMISSIBILITY entries read ((cp * volume) / time) / pressure. Ids 0-2 differ only
            // in the pressure unit: megaPascal, kiloPascal and bar.
            TRANSMISSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_cp)) * new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_day)) / new Dimension(new UnitNode(BasicUnit.u_megaPascal)));
            TRANSMISSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_cp)) * new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_day)) / new Dimension(new UnitNode(BasicUnit.u_kiloPascal)));
            TRANSMISSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_cp)) * new Dimension(new UnitNode(BasicUnit.u_meter, 3)) / new Dimension(new UnitNode(BasicUnit.u_day)) / new Dimension(new UnitNode(BasicUnit.u_bar)));
            TRANSMISSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_cp)) * new Dimension(new UnitNode(BasicUnit.u_stb)) / new Dimension(new UnitNode(BasicUnit.u_day)) / new Dimension(new UnitNode(BasicUnit.u_psia)));

            // Id 4, the cp * cm3 / hour / atm form, is the LAB default.
            TRANSMISSIBILITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_cp)) * new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)) / new Dimension(new UnitNode(BasicUnit.u_hour)) / new Dimension(new UnitNode(BasicUnit.u_atm)));


            SURFACETENSION.Tag = MeasureEnum.SURFACETENSION;
            // SURFACETENSION ids: 0 kilogram / second squared, 1 newton / meter, 2 dyne /
            // centiMeter, 3 lbf / inch.
            SURFACETENSION.addDimension(new Dimension(new UnitNode(BasicUnit.u_kilogram)) / new Dimension(new UnitNode(BasicUnit.u_second, 2)));
            SURFACETENSION.addDimension(new Dimension(new UnitNode(BasicUnit.u_newton)) / new Dimension(new UnitNode(BasicUnit.u_meter)));
            SURFACETENSION.addDimension(new Dimension(new UnitNode(BasicUnit.u_dyne)) / new Dimension(new UnitNode(BasicUnit.u_centiMeter)));
            SURFACETENSION.addDimension(new Dimension(new UnitNode(BasicUnit.u_lbf)) / new Dimension(new UnitNode(BasicUnit.u_inch)));

            ENERGY.Tag = MeasureEnum.ENERGY;
            ENERGY.addDimension(new Dimension(new UnitNode(BasicUnit.u_Joule)));
            // In ENERGY the composed kilogram * meter squared / second squared form is id 1, after
            // u_Joule at id 0. In PRESSURE and VISCOSITY, by contrast, the composed form comes
            // first.
            ENERGY.addDimension(new Dimension(new UnitNode(BasicUnit.u_kilogram)) * new Dimension(new UnitNode(BasicUnit.u_meter, 2)) / new Dimension(new UnitNode(BasicUnit.u_second, 2)));
            ENERGY.addDimension(new Dimension(new UnitNode(BasicUnit.u_kiloJoule)));
            ENERGY.addDimension(new Dimension(new UnitNode(BasicUnit.u_btu)));

            SALINITY.Tag = MeasureEnum.SALINITY;
            SALINITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_kilogram)) / new Dimension(new UnitNode(BasicUnit.u_meter, 3)));
            SALINITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_gram)) / new Dimension(new UnitNode(BasicUnit.u_centiMeter, 3)));
            SALINITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_gram)) / new Dimension(new UnitNode(BasicUnit.u_mL)));
            SALINITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_pound)) / new Dimension(new UnitNode(BasicUnit.u_feet, 3)));
            SALINITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_pound)) / new Dimension(new UnitNode(BasicUnit.u_stb)));
            // u_ppm is id 5, which all three named systems choose as the SALINITY default.
            SALINITY.addDimension(new Dimension(new UnitNode(BasicUnit.u_ppm)));
        }
        #endregion
        #endregion

        /// <summary>
        /// Return the measurement unit of <seealso cref="MeasureEnum"/>
        /// </summary>
        public static Measure Convert(MeasureEnum tag, string expression = "", IMeasurementInquirer measurInquirer = null)
        {
            // Returns one of the shared static instances, so the object is the same for every
            // caller and its DefaultUnitId is shared state. The expression and measurInquirer
            // arguments are read only in the USER_DEFINED branch.
            switch (tag)
            {
                case MeasureEnum.INT2FLOAT: return INT2FLOAT;
                case MeasureEnum.BOOL2FLOAT: return BOOL2FLOAT;
                case MeasureEnum.PUREFLOAT: return PUREFLOAT;
                case MeasureEnum.PROPORTION: return PROPORTION;
                case MeasureEnum.TIME: return TIME;
                case MeasureEnum.LENGTH: return LENGTH;
                case MeasureEnum.AREA: return AREA;
                case MeasureEnum.VOLUME: return VOLUME;
                case MeasureEnum.RESERVOIR_VOLUME: return RESERVOIR_VOLUME;
                case MeasureEnum.VOLUME_CUM_LIQUID: return VOLUME_CUM_LIQUID;
                case MeasureEnum.VOLUME_CUM_GAS: return VOLUME_CUM_GAS;
                case MeasureEnum.FLOWRATE_SURF_LIQUID: return FLOWRATE_SURF_LIQUID;
                case MeasureEnum.FLOWRATE_SURF_GAS: return FLOWRATE_SURF_GAS;
                case MeasureEnum.DENSITY: return DENSITY;
                case MeasureEnum.POLYMER_DENSITY: return POLYMER_DENSITY;
                case MeasureEnum.PRESSURE: return PRESSURE;
                case MeasureEnum.COMPRESSIBILITY: return COMPRESSIBILITY;
                case MeasureEnum.TEMPERATURE: return TEMPERATURE;
                case MeasureEnum.ABS_TEMPERATURE: return ABS_TEMPERATURE;
                case MeasureEnum.VISCOSITY: return VISCOSITY;
                case MeasureEnum.PERMEABILITY: return PERMEABILITY;
                case MeasureEnum.FVF_LIQUID: return FVF_LIQUID;
                case MeasureEnum.FVF_GAS: return FVF_GAS;
                case MeasureEnum.GasOilRatio2Mass: return GasOilRatio2Mass;
                case MeasureEnum.GLR: return GLR;
                case MeasureEnum.LGR: return LGR;
                case MeasureEnum.MASS: return MASS;
                case MeasureEnum.MOLES: return MOLES;
                case MeasureEnum.TRANSMISSIBILITY: return TRANSMISSIBILITY;
                case MeasureEnum.SURFACETENSION: return SURFACETENSION;
                case MeasureEnum.ENERGY: return ENERGY;
                case MeasureEnum.SALINITY: return SALINITY;

                // USER_DEFINED obtains the Measure by running the expression text through the
                // command-system Expression interpreter, passing measurInquirer to Excute, and
                // returning the result's MeasureObject.
                case MeasureEnum.USER_DEFINED:
                    try
                    {
                        // Any exception from interpreting or executing the expression is rethrown
                        // as a plain Exception that carries the original message text behind a
                        // fixed prefix.
                        return Expression.Interpreter(expression).Excute(measurInquirer).MeasureObject;
                    }
                    catch (Exception err)
                    { throw new Exception("Generate custom unit error: " + err.Message); }
            }
            // Reached for an enum value with no case, leaving the caller with null.
            return null;
        }

        /// <summary>
        /// Sets the default unit id of all 32 catalogue entries from a fixed table for METRIC,
        /// FIELD or LAB. Any other UnitSystemEnum value matches no case and leaves every default as
        /// it was.
        /// </summary>
        public static void ResetDefaultDimensions(UnitSystemEnum unitSystem)
        {
            switch (unitSystem)
            {
                // METRIC mostly picks id 0, the meter, kilogram and second based entry. The
                // exceptions include PROPORTION 1 (u_pct), TIME 3 (u_day), PRESSURE 1
                // (u_megaPascal), TEMPERATURE 1 (u_Celsius) and VISCOSITY 1 (u_cp).
                case UnitSystemEnum.METRIC:
                    INT2FLOAT.DefaultUnitId = 0;
                    BOOL2FLOAT.DefaultUnitId = 0;
                    PUREFLOAT.DefaultUnitId = 0;
                    PROPORTION.DefaultUnitId = 1;
                    TIME.DefaultUnitId = 3;
                    LENGTH.DefaultUnitId = 0;
                    AREA.DefaultUnitId = 0;
                    VOLUME.DefaultUnitId = 0;
                    RESERVOIR_VOLUME.DefaultUnitId = 0;
                    // The cumulative volumes follow their own lists: 2 is u_IO4CubicMeter for
                    // liquid, and 3 below is u_IO8CubicMeter for gas.
                    VOLUME_CUM_LIQUID.DefaultUnitId = 2;
                    VOLUME_CUM_GAS.DefaultUnitId = 3;
                    FLOWRATE_SURF_LIQUID.DefaultUnitId = 0;
                    // Id 0 differs between the two flow rates: it is IO4CubicMeter per day for gas
                    // but meter cubed per day for liquid.
                    FLOWRATE_SURF_GAS.DefaultUnitId = 0;
                    DENSITY.DefaultUnitId = 0;
                    POLYMER_DENSITY.DefaultUnitId = 0;
                    PRESSURE.DefaultUnitId = 1;
                    COMPRESSIBILITY.DefaultUnitId = 1;
                    TEMPERATURE.DefaultUnitId = 1;
                    ABS_TEMPERATURE.DefaultUnitId = 0;
                    VISCOSITY.DefaultUnitId = 1;
                    // Index 3 is millidarcy, and all three systems share it.
                    PERMEABILITY.DefaultUnitId = 3;
                    FVF_LIQUID.DefaultUnitId = 0;
                    FVF_GAS.DefaultUnitId = 0;
                    GasOilRatio2Mass.DefaultUnitId = 0;
                    GLR.DefaultUnitId = 0;
                    LGR.DefaultUnitId = 0;
                    MASS.DefaultUnitId = 0;
                    MOLES.DefaultUnitId = 1;
                    TRANSMISSIBILITY.DefaultUnitId = 0;
                    SURFACETENSION.DefaultUnitId = 1;
                    // ENERGY id 2 is u_kiloJoule, and MOLES id 1 above is u_kgMole.
                    ENERGY.DefaultUnitId = 2;
                    SALINITY.DefaultUnitId = 5;
                    break;
                // FIELD ids traced through the registrations: LENGTH 4 is u_feet, AREA 3 feet
                // squared, VOLUME 6 feet cubed, PRESSURE 5 u_psia, TEMPERATURE 2 u_Fahrenheit and
                // MASS 5 u_pound.
                case UnitSystemEnum.FIELD:
                    INT2FLOAT.DefaultUnitId = 0;
                    BOOL2FLOAT.DefaultUnitId = 0;
                    PUREFLOAT.DefaultUnitId = 0;
                    PROPORTION.DefaultUnitId = 1;
                    TIME.DefaultUnitId = 3;
                    LENGTH.DefaultUnitId = 4;
                    AREA.DefaultUnitId = 3;
                    VOLUME.DefaultUnitId = 6;
                    // RESERVOIR_VOLUME 7 is u_stb while VOLUME stays on feet cubed. The cumulative
                    // entries at id 6 are u_megaStb for liquid and u_megaMscf for gas.
                    RESERVOIR_VOLUME.DefaultUnitId = 7;
                    VOLUME_CUM_LIQUID.DefaultUnitId = 6;
                    VOLUME_CUM_GAS.DefaultUnitId = 6;
                    // For the flow rates, liquid id 4 is stb per day and gas id 5 is milleScf per
                    // day. DENSITY 3 is pound per feet cubed, and POLYMER_DENSITY 4 is pound per
                    // stb.
                    FLOWRATE_SURF_LIQUID.DefaultUnitId = 4;
                    FLOWRATE_SURF_GAS.DefaultUnitId = 5;
                    DENSITY.DefaultUnitId = 3;
                    POLYMER_DENSITY.DefaultUnitId = 4;
                    PRESSURE.DefaultUnitId = 5;
                    COMPRESSIBILITY.DefaultUnitId = 4;
                    TEMPERATURE.DefaultUnitId = 2;
                    ABS_TEMPERATURE.DefaultUnitId = 1;
                    VISCOSITY.DefaultUnitId = 1;
                    PERMEABILITY.DefaultUnitId = 3;
                    // Id 3 selects stb/stb in FVF_LIQUID, stb/milleScf in FVF_GAS and LGR,
                    // milleScf/stb in GLR, and stb/pound in GasOilRatio2Mass.
                    FVF_LIQUID.DefaultUnitId = 3;
                    FVF_GAS.DefaultUnitId = 3;
                    GasOilRatio2Mass.DefaultUnitId = 3;
                    GLR.DefaultUnitId = 3;
                    LGR.DefaultUnitId = 3;
                    MASS.DefaultUnitId = 5;
                    MOLES.DefaultUnitId = 2;
                    // TRANSMISSIBILITY 3 is the cp * stb / day / psia entry; SURFACETENSION 2 is
                    // dyne per centiMeter and ENERGY 3 is u_btu.
                    TRANSMISSIBILITY.DefaultUnitId = 3;
                    SURFACETENSION.DefaultUnitId = 2;
                    ENERGY.DefaultUnitId = 3;
                    SALINITY.DefaultUnitId = 5;
                    break;

                // LAB is centimetre and hour based: TIME 2 is u_hour, LENGTH 2 centiMeter, AREA 2
                // centimetre squared, VOLUME 4 centimetre cubed, and both cumulative volumes use
                // id 0, which is centimetre cubed in their lists.
                case UnitSystemEnum.LAB:
                    INT2FLOAT.DefaultUnitId = 0;
                    BOOL2FLOAT.DefaultUnitId = 0;
                    PUREFLOAT.DefaultUnitId = 0;
                    PROPORTION.DefaultUnitId = 1;
                    TIME.DefaultUnitId = 2;
                    LENGTH.DefaultUnitId = 2;
                    AREA.DefaultUnitId = 2;
                    VOLUME.DefaultUnitId = 4;
                    RESERVOIR_VOLUME.DefaultUnitId = 4;
                    VOLUME_CUM_LIQUID.DefaultUnitId = 0;
                    VOLUME_CUM_GAS.DefaultUnitId = 0;
                    // Flow-rate ids 1 (liquid) and 2 (gas) both name centimetre cubed per hour,
                    // because the gas list has an extra IO4CubicMeter per day entry at id 0.
                    FLOWRATE_SURF_LIQUID.DefaultUnitId = 1;
                    FLOWRATE_SURF_GAS.DefaultUnitId = 2;
                    DENSITY.DefaultUnitId = 1;
                    POLYMER_DENSITY.DefaultUnitId = 1;
                    // PRESSURE 3 and COMPRESSIBILITY 3 are atm and atm to the -1. DENSITY 1 above
                    // is gram per centimetre cubed.
                    PRESSURE.DefaultUnitId = 3;
                    COMPRESSIBILITY.DefaultUnitId = 3;
                    TEMPERATURE.DefaultUnitId = 1;
                    ABS_TEMPERATURE.DefaultUnitId = 0;
                    VISCOSITY.DefaultUnitId = 1;
                    PERMEABILITY.DefaultUnitId = 3;
                    FVF_LIQUID.DefaultUnitId = 1;
                    FVF_GAS.DefaultUnitId = 1;
                    // GasOilRatio2Mass keeps id 3 (stb per pound), the same as FIELD, while FVF,
                    // GLR and LGR use id 1, the centimetre cubed ratio.
                    GasOilRatio2Mass.DefaultUnitId = 3;
                    GLR.DefaultUnitId = 1;
                    LGR.DefaultUnitId = 1;
                    // MASS 4 is u_gram, MOLES 0 is u_mole and ENERGY 0 below is u_Joule.
                    MASS.DefaultUnitId = 4;
                    MOLES.DefaultUnitId = 0;
                    TRANSMISSIBILITY.DefaultUnitId = 4;
                    SURFACETENSION.DefaultUnitId = 1;
                    ENERGY.DefaultUnitId = 0;
                    SALINITY.DefaultUnitId = 5;
                    break;
            }
        }

       
        /// <summary>
        /// Sets defaults from a caller-supplied table instead of a named system. The array must
        /// hold exactly 29 entries: one per catalogue entry except INT2FLOAT, BOOL2FLOAT and
        /// PUREFLOAT, whose defaults this overload never touches. A null array fails on the Length
        /// read with NullReferenceException.
        /// </summary>
        public static void ResetDefaultDimensions(short[] defaultDimensions)
        {
            // Only the count is checked. Individual values are stored without checking them
            // against each measure's unit count, so 7 for PROPORTION, which has two units, is
            // accepted.
            if (defaultDimensions.Length != 29)
            {
                throw new Exception("Incorrect number of units");
            }

            // Array positions follow the static field order from PROPORTION onward, from 0
            // PROPORTION and 1 TIME through 28 SALINITY. A table that reproduces METRIC would
            // begin 1, 3, 0, 0.
            PROPORTION.DefaultUnitId = defaultDimensions[0];
            TIME.DefaultUnitId = defaultDimensions[1];
            LENGTH.DefaultUnitId = defaultDimensions[2];
            AREA.DefaultUnitId = defaultDimensions[3];
            VOLUME.DefaultUnitId = defaultDimensions[4];
            RESERVOIR_VOLUME.DefaultUnitId = defaultDimensions[5];
            VOLUME_CUM_LIQUID.DefaultUnitId = defaultDimensions[6];
            VOLUME_CUM_GAS.DefaultUnitId = defaultDimensions[7];
            FLOWRATE_SURF_LIQUID.DefaultUnitId = defaultDimensions[8];
            FLOWRATE_SURF_GAS.DefaultUnitId = defaultDimensions[9];
            DENSITY.DefaultUnitId = defaultDimensions[10];
            POLYMER_DENSITY.DefaultUnitId = defaultDimensions[11];
            PRESSURE.DefaultUnitId = defaultDimensions[12];
            COMPRESSIBILITY.DefaultUnitId = defaultDimensions[13];
            TEMPERATURE.DefaultUnitId = defaultDimensions[14];
            ABS_TEMPERATURE.DefaultUnitId = defaultDimensions[15];
            VISCOSITY.DefaultUnitId = defaultDimensions[16];
            PERMEABILITY.DefaultUnitId = defaultDimensions[17];
            FVF_LIQUID.DefaultUnitId = defaultDimensions[18];
            FVF_GAS.DefaultUnitId = defaultDimensions[19];
            GasOilRatio2Mass.DefaultUnitId = defaultDimensions[20];
            GLR.DefaultUnitId = defaultDimensions[21];
            LGR.DefaultUnitId = defaultDimensions[22];
            MASS.DefaultUnitId = defaultDimensions[23];
            MOLES.DefaultUnitId = defaultDimensions[24];
            TRANSMISSIBILITY.DefaultUnitId = defaultDimensions[25];
            SURFACETENSION.DefaultUnitId = defaultDimensions[26];
            ENERGY.DefaultUnitId = defaultDimensions[27];
            SALINITY.DefaultUnitId = defaultDimensions[28];
        }
    }
}
