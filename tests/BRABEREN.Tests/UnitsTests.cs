/*
 * Tests the unit system: Measure objects that convert between SI and unit ids, and Measurement
 * values that store SI and convert on the way in and out. It also covers arithmetic and series
 * functions on measurements, and user-defined measures built from expressions. Named resolves the
 * variable names in those expressions, and SimResultTests uses it to build observed values.
 * Default units are set through static calls on Measure, so the test that changes them restores
 * them in a finally block.
 */
using System;
using System.Collections.Generic;
using BRABEREN.CommandSystem;
using BRABEREN.UnitSystem;
using BRABEREN.Utils;
using Xunit;

namespace BRABEREN.Tests
{
    /// <summary>Resolves variable names from a dictionary, as a caller's inquirer would.</summary>
    public class Named : IMeasurementInquirer
    {
        /// <summary>
        /// A later add under the same name overwrites the earlier one. The Add methods return this,
        /// so calls can be chained.
        /// </summary>
        private readonly Dictionary<string, Measurement> values = new Dictionary<string, Measurement>();

        public Named Add(string name, MeasureEnum measure, params double[] si)
        {
            values[name] = Make(measure, si);
            return this;
        }

        public Named Add(string name, Measurement m)
        {
            values[name] = m;
            return this;
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException from the dictionary indexer, which makes the
        /// lookup fail in UserDefinedMeasuresMergeOneUnitPerUnitSystem.
        /// </summary>
        public Measurement Locate(string variableStr) => values[variableStr];

        /// <summary>
        /// Values are given in SI, and the new measurement starts in its measure's default unit.
        /// </summary>
        public static Measurement Make(MeasureEnum measure, params double[] si)
        {
            var m = new Measurement(measure);
            m.SetSI(si);
            return m;
        }
    }

    public class UnitsTests
    {
        private static double[] SI(Measurement m)
        {
            m.GetSI(out double[] v);
            return v;
        }

        [Fact]
        public void ConvertGivesTheMeasureWithItsUnitsInIdOrder()
        {
            // Unit ids index this list in order: for pressure, id 1 is MPa, 2 bar, 3 atm, 4 kPa
            // and 5 psia. The same Measure instance is returned on every call.
            var pressure = Measure.Convert(MeasureEnum.PRESSURE);
            Assert.Equal(MeasureEnum.PRESSURE, pressure.Tag);
            Assert.Equal(new List<string> { "kg·m⁻¹·s⁻²", "MPa", "bar", "atm", "kPa", "psia" }, pressure.getUnitList());
            Assert.Same(pressure, Measure.Convert(MeasureEnum.PRESSURE));
            // getSIData converts from a unit into SI, so 2.5 MPa becomes 2.5e6. getData converts
            // back, so a round trip through atm returns 1 to within 12 digits.
            Assert.Equal(2.5e6, pressure.getSIData(2.5, 1));
            Assert.Equal(1.0, pressure.getData(pressure.getSIData(1, 3), 3), 12);

            double[] values = { 1, 2 };
            // The array overloads convert in place: 1 and 2 bar become 1e5 and 2e5, and reading
            // those in kPa gives 100 and 200.
            pressure.getSIData(values, 2);
            Assert.Equal(new[] { 1e5, 2e5 }, values);
            pressure.getData(values, 4);
            Assert.Equal(new[] { 100.0, 200.0 }, values);

            Assert.Equal(453.59237, Measure.Convert(MeasureEnum.MOLES).getSIData(1, 2), 9);
        }

        [Fact]
        public void TemperatureUnitsApplyTheirOffsets()
        {
            var temperature = Measure.Convert(MeasureEnum.TEMPERATURE);
            // Temperature units 1 and 2 apply an offset as well as a factor. 100 in unit 1 and 212
            // in unit 2 both give 373.15 in SI, and -40 from unit 1 reads as -40 in unit 2.
            Assert.Equal(373.15, temperature.getSIData(100, 1), 9);
            Assert.Equal(373.15, temperature.getSIData(212, 2), 9);
            Assert.Equal(212, temperature.getData(373.15, 2), 9);
            Assert.Equal(-40, temperature.getData(temperature.getSIData(-40, 1), 2), 9);
        }

        [Fact]
        public void ResetDefaultDimensionsBySystemAndByArray()
        {
            // The finally block sets every default back to unit 0, since a zero entry selects id
            // 0, as the TIME check shows.
            try
            {
                // A unit system sets each measure's default: FIELD gives pressure id 5 and length
                // id 4, and a new Measurement starts in that default unit.
                Measure.ResetDefaultDimensions(UnitSystemEnum.FIELD);
                Assert.Equal(5, Measure.Convert(MeasureEnum.PRESSURE).DefaultUnitId);
                Assert.Equal(4, Measure.Convert(MeasureEnum.LENGTH).DefaultUnitId);
                Assert.Equal(5, new Measurement(MeasureEnum.PRESSURE).CurrentUnitId);

                Measure.ResetDefaultDimensions(UnitSystemEnum.LAB);
                Assert.Equal(2, Measure.Convert(MeasureEnum.TIME).DefaultUnitId);

                // The array overload takes one id per measure, and entries left at 0 select unit
                // 0. An array of 28 entries is rejected.
                var ids = new short[29];
                ids[0] = 1;  // PROPORTION
                ids[12] = 3; // PRESSURE
                ids[28] = 5; // SALINITY
                Measure.ResetDefaultDimensions(ids);
                Assert.Equal(1, Measure.Convert(MeasureEnum.PROPORTION).DefaultUnitId);
                Assert.Equal(3, Measure.Convert(MeasureEnum.PRESSURE).DefaultUnitId);
                Assert.Equal(5, Measure.Convert(MeasureEnum.SALINITY).DefaultUnitId);
                Assert.Equal(0, Measure.Convert(MeasureEnum.TIME).DefaultUnitId);

                Assert.Throws<Exception>(() => Measure.ResetDefaultDimensions(new short[28]));
            }
            finally
            {
                Measure.ResetDefaultDimensions(new short[29]);
            }
        }

        [Fact]
        public void NamesTurnIntoEnums()
        {
            // Measure names parse from lower case, and anything unknown, including null, becomes
            // USER_DEFINED. Unit system names must match in case, and a lower-case name throws
            // ArgumentException.
            Assert.Equal(MeasureEnum.PRESSURE, "pressure".ConvertToMeasureEnum());
            Assert.Equal(MeasureEnum.USER_DEFINED, "pressures".ConvertToMeasureEnum());
            Assert.Equal(MeasureEnum.USER_DEFINED, ((string)null).ConvertToMeasureEnum());
            Assert.Equal(UnitSystemEnum.FIELD, "FIELD".ToUnitSystemEnum());
            Assert.Throws<ArgumentException>(() => "field".ToUnitSystemEnum());
        }

        [Fact]
        public void MeasurementKeepsSIAndConvertsInUnits()
        {
            var p = new Measurement(MeasureEnum.PRESSURE);
            // Values are stored in SI: 2 MPa is kept as 2e6 and reads back as 20 bar.
            p.SetInUnit(2, 1);
            Assert.Equal(2e6, p.GetSI());
            Assert.Equal(20, p.GetInUnit(2), 9);

            // Each append can use its own unit: 5 in kPa becomes 5e3, which reads as 0.005 in MPa.
            p.AppendInUnit(new double[] { 3, 4 }, 1);
            p.AppendInUnit(new List<double> { 5 }, 4);
            Assert.Equal(new[] { 2e6, 3e6, 4e6, 5e3 }, SI(p));
            p.GetInUnit(out double[] mpa, 1);
            Assert.Equal(new[] { 2, 3, 4, 0.005 }, mpa);
            // The scalar accessors throw AccessViolationException unless the measurement holds one
            // value, and appending an empty array is refused the same way.
            Assert.Throws<AccessViolationException>(() => p.GetSI());
            Assert.Throws<AccessViolationException>(() => p.AppendInUnit(new double[0], 1));

            // Fill works in SI and replaces the contents. SetSI with null leaves no values, after
            // which scalar reads throw.
            p.Fill(2, 7);
            Assert.Equal(new double[] { 7, 7 }, SI(p));
            p.SetSI((double[])null);
            Assert.Equal(0, p.Count);
            Assert.Throws<AccessViolationException>(() => p.GetInUnit(1));

            p.CurrentUnitId = 3;
            Assert.Equal(3, p.CurrentUnitId);
            p.CurrentUnitId = p.DefaultUnitId;
            Assert.Equal(p.DefaultUnitId, p.CurrentUnitId);
        }

        [Fact]
        public void IntegerAndBooleanMeasuresTreatTheirValues()
        {
            // INT2FLOAT rounds each value to the nearest integer: 2.6 to 3, 1.4 to 1 and -0.6 to
            // -1.
            var i = new Measurement(MeasureEnum.INT2FLOAT);
            i.Fill(3, 2.6);
            Assert.Equal(new double[] { 3, 3, 3 }, SI(i));
            i.SetInUnit(new[] { 1.4, -0.6 }, 0);
            Assert.Equal(new double[] { 1, -1 }, SI(i));

            // BOOL2FLOAT turns any nonzero value, NaN included, into 1 and leaves 0 as 0.
            var b = new Measurement(MeasureEnum.BOOL2FLOAT);
            b.SetSI(0.5);
            Assert.Equal(1, b.GetSI());
            b.SetSI(new[] { 0, -3, double.NaN });
            Assert.Equal(new double[] { 0, 1, 1 }, SI(b));
        }

        [Fact]
        public void AdditionAndSubtractionBroadcastAndCheckUnits()
        {
            // A single-value operand is broadcast over the other: 10 plus 1, 2 and 3 gives 11, 12
            // and 13. A PUREFLOAT operand takes on the other side's measure. Different measures
            // throw, and so do operands of lengths 3 and 2.
            var a = Named.Make(MeasureEnum.PRESSURE, 1, 2, 3);
            var s = Named.Make(MeasureEnum.PRESSURE, 10);
            Assert.Equal(new double[] { 11, 12, 13 }, SI(a + s));
            Assert.Equal(new double[] { 11, 12, 13 }, SI(s + a));
            Assert.Equal(new double[] { 9, 8, 7 }, SI(s - a));
            Assert.Equal(new double[] { -9, -8, -7 }, SI(a - s));
            Assert.Equal(new double[] { 0, 0, 0 }, SI(a - a));
            Assert.Equal(MeasureEnum.PRESSURE, (a + Named.Make(MeasureEnum.PUREFLOAT, 1)).MeasureTag);
            Assert.Equal(MeasureEnum.PRESSURE, (Named.Make(MeasureEnum.PUREFLOAT, 1) - a).MeasureTag);

            Assert.Throws<Exception>(() => a + Named.Make(MeasureEnum.LENGTH, 1));
            Assert.Throws<Exception>(() => a - Named.Make(MeasureEnum.PRESSURE, 1, 2));
        }

        [Fact]
        public void ProductAndQuotientBuildANewMeasure()
        {
            // Products and quotients give a USER_DEFINED measure whose unit string joins the
            // operands' current units, here km·km. The stored values are SI products, 2×2 and 3×3.
            // Reading 9 in that measure's SI unit as unit 0 gives 9e-6.
            var length = Named.Make(MeasureEnum.LENGTH, 2, 3);
            length.CurrentUnitId = 1; // km
            var area = length * length;
            Assert.Equal(MeasureEnum.USER_DEFINED, area.MeasureTag);
            Assert.Equal(new double[] { 4, 9 }, SI(area));
            Assert.Equal("km·km", area.AvailableUnitStrs[0]);
            Assert.Equal(9e-6, area.GetCore4ArithmeticOperations().MeasureObject.getData(9, 0), 15);

            var time = Named.Make(MeasureEnum.TIME, 4);
            // Quotients divide SI values element by element, 2/4 and 3/4. Operands of lengths 2
            // and 3 cannot be paired, so the product throws.
            Assert.Equal(new[] { 0.5, 0.75 }, SI(length / time));
            Assert.Equal(new double[] { 8, 12 }, SI(time * length));
            Assert.Throws<Exception>(() => length * Named.Make(MeasureEnum.TIME, 1, 2, 3));
        }

        [Fact]
        public void ANearZeroDivisorGivesZero()
        {
            // Divisors of 0.0001, 0.0009 and 0 give 0 for that element instead of a quotient,
            // while 2 and 3 divide normally: 3/2 = 1.5 and 6/3 = 2.
            var a = Named.Make(MeasureEnum.PUREFLOAT, 3, 4);
            Assert.Equal(new double[] { 1.5, 0 }, SI(a / Named.Make(MeasureEnum.PUREFLOAT, 2, 0.0001)));
            Assert.Equal(new double[] { 0, 0 }, SI(a / Named.Make(MeasureEnum.PUREFLOAT, 0.0009)));
            Assert.Equal(new double[] { 0, 2 }, SI(Named.Make(MeasureEnum.PUREFLOAT, 6) / Named.Make(MeasureEnum.PUREFLOAT, 0, 3)));

            // The cut-off is taken in the divisor's current unit: 500 Pa is 0.0005 MPa.
            var p = Named.Make(MeasureEnum.PRESSURE, 500);
            Assert.Equal(new[] { 3 / 500.0, 4 / 500.0 }, SI(a / p));
            p.CurrentUnitId = 1;
            Assert.Equal(new double[] { 0, 0 }, SI(a / p));
        }

        [Fact]
        public void SeriesFunctions()
        {
            var a = Named.Make(MeasureEnum.PRESSURE, 5, -7, 4);
            // For 5, -7, 4, CUMSUM gives 5, -2, 2. DIFF starts at 0 and then takes each change,
            // -12 and 11. AVERAGE is 2/3, and the results keep the pressure measure. On an empty
            // measurement FIRST, CUMSUM and AVERAGE give NaN.
            Assert.Equal(5, Measurement.FIRST(a).GetSI());
            Assert.Equal(4, Measurement.LAST(a).GetSI());
            Assert.Equal(new double[] { 5, -2, 2 }, SI(Measurement.CUMSUM(a)));
            Assert.Equal(new double[] { 0, -12, 11 }, SI(Measurement.DIFF(a)));
            Assert.Equal(5, Measurement.MAX(a).GetSI());
            Assert.Equal(-7, Measurement.MIN(a).GetSI());
            Assert.Equal(2.0 / 3, Measurement.AVERAGE(a).GetSI(), 12);
            Assert.Equal(new double[] { 5, 7, 4 }, SI(Measurement.ABS(a)));
            // CATENATE appends the values of the second measurement after those of the first.
            Assert.Equal(new double[] { 5, -7, 4, 1 }, SI(Measurement.CATENATE(a, Named.Make(MeasureEnum.PRESSURE, 1))));
            Assert.Equal(MeasureEnum.PRESSURE, Measurement.CUMSUM(a).MeasureTag);

            var empty = new Measurement(MeasureEnum.PRESSURE);
            Assert.True(double.IsNaN(Measurement.FIRST(empty).GetSI()));
            Assert.True(double.IsNaN(Measurement.CUMSUM(empty).GetSI()));
            Assert.True(double.IsNaN(Measurement.AVERAGE(empty).GetSI()));
        }

        [Fact]
        public void ABinaryRoundTripKeepsTheMeasure()
        {
            var p = Named.Make(MeasureEnum.PRESSURE, 1, 2);
            p.CurrentUnitId = 1;
            // The copy is a new Measurement, yet it points to the same pressure Measure object
            // that Convert returns, and it keeps current unit 1 and the SI values. A USER_DEFINED
            // measure comes back with the same unit strings.
            var copy = p.DeepCopyByBinary();
            Assert.NotSame(p, copy);
            Assert.Same(Measure.Convert(MeasureEnum.PRESSURE), copy.MeasureObject);
            Assert.Same(Measure.Convert(MeasureEnum.PRESSURE), p.MeasureObject);
            Assert.Equal(new double[] { 1, 2 }, SI(copy));
            Assert.Equal(1, copy.CurrentUnitId);

            var custom = Named.Make(MeasureEnum.LENGTH, 2) / Named.Make(MeasureEnum.TIME, 1);
            var customCopy = custom.DeepCopyByBinary();
            Assert.Equal(MeasureEnum.USER_DEFINED, customCopy.MeasureTag);
            Assert.Equal(custom.AvailableUnitStrs, customCopy.AvailableUnitStrs);
            Assert.Equal(2, customCopy.GetSI());
        }

        [Fact]
        public void UserDefinedMeasuresMergeOneUnitPerUnitSystem()
        {
            var metricLength = Named.Make(MeasureEnum.LENGTH, 1);
            var metricTime = Named.Make(MeasureEnum.TIME, 1);
            var fieldLength = Named.Make(MeasureEnum.LENGTH, 1);
            fieldLength.CurrentUnitId = 4; // ft
            var fieldTime = Named.Make(MeasureEnum.TIME, 1);
            fieldTime.CurrentUnitId = 3;   // d
            var metric = new Named().Add("L", metricLength).Add("T", metricTime);
            var field = new Named().Add("L", fieldLength).Add("T", fieldTime);
            var lab = new Named().Add("L", metricLength).Add("T", metricTime);

            // Each inquirer yields one unit, and equal units are merged: metric and lab both give
            // m·s⁻¹, while field gives ft·d⁻¹. UnitIndexInMeasureSystem records which unit each
            // inquirer's system uses, here 0, 1, 0. Converting 1 ft·d⁻¹ to SI gives 0.3048/86400.
            var speed = MeasureUDM.Generate("L/T", new List<IMeasurementInquirer> { metric, field, lab });
            Assert.Equal(MeasureEnum.USER_DEFINED, speed.Tag);
            Assert.Equal(new List<string> { "m·s⁻¹", "ft·d⁻¹" }, speed.getUnitList());
            Assert.Equal(new short[] { 0, 1, 0 }, speed.UnitIndexInMeasureSystem);
            Assert.Equal(0, speed.DefaultUnitId);
            Assert.Equal(0.3048 / 86400, speed.getSIData(1, 1), 15);

            // An incomplete expression makes Generate throw.
            Assert.Throws<Exception>(() => MeasureUDM.Generate("L/", new List<IMeasurementInquirer> { metric }));

            // An instantiator that fails halfway leaves nothing behind for the next one.
            var partial = new Named().Add("L", metricLength);
            var fieldOnly = MeasureUDM.Generate("L/T", new List<IMeasurementInquirer> { partial, field });
            // With T missing from partial, only the field unit is kept, and both positions map to
            // index 0.
            Assert.Equal(new List<string> { "ft·d⁻¹" }, fieldOnly.getUnitList());
            Assert.Equal(new short[] { 0, 0 }, fieldOnly.UnitIndexInMeasureSystem);
        }

        [Fact]
        public void ConvertBuildsAUserDefinedMeasureFromAnExpression()
        {
            var length = Named.Make(MeasureEnum.LENGTH, 1);
            length.CurrentUnitId = 1; // km
            // Given an expression and an inquirer, Convert builds a new USER_DEFINED measure on
            // every call from the variables' current units. With L in km this gives km·km, so 1 in
            // unit 0 is 1e6 in SI.
            var area = Measure.Convert(MeasureEnum.USER_DEFINED, "L*L", new Named().Add("L", length));
            Assert.Equal(MeasureEnum.USER_DEFINED, area.Tag);
            Assert.Equal(1e6, area.getSIData(1, 0));
            Assert.NotSame(area, Measure.Convert(MeasureEnum.USER_DEFINED, "L*L", new Named().Add("L", length)));

            // A variable the inquirer cannot resolve makes Convert throw, with a message that
            // starts with Generate custom unit error.
            var err = Assert.Throws<Exception>(() => Measure.Convert(MeasureEnum.USER_DEFINED, "L*M", new Named().Add("L", length)));
            Assert.StartsWith("Generate custom unit error", err.Message);
        }
    }
}
