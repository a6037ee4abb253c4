/*
 * Kinds of physical measure a value can carry, from integers or booleans taken as floats through
 * time, length, pressure and flow quantities, with UNDETERMINED and USER_DEFINED last;
 * IPhysicalValue.MeasureTag and IUnitConvert.Convert use these values.
 */
namespace BRABEREN.UnitSystem
{
    public enum MeasureEnum
    {
        INT2FLOAT,
        BOOL2FLOAT,
        PUREFLOAT,
        PROPORTION,
        TIME,
        LENGTH,
        AREA,
        VOLUME,
        RESERVOIR_VOLUME,
        VOLUME_CUM_LIQUID,
        VOLUME_CUM_GAS,
        FLOWRATE_SURF_LIQUID,
        FLOWRATE_SURF_GAS,
        DENSITY,
        POLYMER_DENSITY,
        PRESSURE,
        COMPRESSIBILITY,
        TEMPERATURE,
        ABS_TEMPERATURE,
        VISCOSITY,
        PERMEABILITY,
        FVF_LIQUID,
        FVF_GAS,
        GasOilRatio2Mass,
        GLR,
        LGR,
        MASS,
        MOLES,
        TRANSMISSIBILITY,
        SURFACETENSION,
        ENERGY,
        SALINITY,
        UNDETERMINED,
        USER_DEFINED
    }
}
