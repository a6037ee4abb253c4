/*
 * Checks how the parameters of a derived study's desk mark themselves modified against the
 * matching knots of the base case. Int, bool and string parameters count as modified only while
 * their values differ from the source. DifferencesRecollect lists each difference as the derived
 * value, an arrow, then the source value. Double parameters keep SI values and convert through
 * unit ids. The data table holds its values row by row, each column in its own unit. Value can be
 * read only when there are zero or one elements; more elements throw AccessViolationException.
 */
using System;
using System.Linq;
using BRABEREN.KnotSystem;
using BRABEREN.UnitSystem;
using Xunit;

namespace BRABEREN.Tests
{
    public class ParameterTests : RegistryTest
    {
        /// <summary>The desk of a derived case, whose knots compare against the base case's.</summary>
        private static (Desk desk, Study derived) DerivedDesk()
        {
            // Derived is built from BaseCase, so every knot on the returned desk has a source to
            // compare against.
            var derived = Derived(BaseCase());
            return (derived.In.Desk, derived);
        }

        [Fact]
        public void ValueParametersMarkThemselvesAgainstTheirSource()
        {
            var (desk, derived) = DerivedDesk();
            var input = derived.Input;

            // Both values now differ from the source values 3 and True, so the input counts two
            // modifications.
            desk.Layers.Value = 5;
            desk.Open.Value = false;
            Assert.True(desk.Layers.Modified);
            Assert.Equal(2, input.ModificationsCount);
            Assert.False(desk.Layers.IsDefault);
            // The differences are sorted before the comparison, so the order they are returned in
            // does not matter.
            Assert.Equal(new[] { "ENTITY.DESK.LAYERS:(Value)5→3", "ENTITY.DESK.OPEN:(Value)False→True" },
                derived.DifferencesRecollect().OrderBy(d => d));

            // Setting the values back to the source values, one 3 and one True, clears both
            // modifications and makes Layers default again.
            desk.Layers.ValueArray = new[] { 3 };
            desk.Open.Fill(1, true);
            Assert.Equal(0, input.ModificationsCount);
            Assert.True(desk.Layers.IsDefault);
            Assert.Empty(derived.DifferencesRecollect());

            // Fill with count 2 gives two elements: Value throws, and the array now differs from
            // the source's single 3.
            desk.Layers.Fill(2, 3);
            Assert.Equal(new[] { 3, 3 }, desk.Layers.ValueArray);
            Assert.Throws<AccessViolationException>(() => desk.Layers.Value);
            Assert.Equal(1, input.ModificationsCount);
            // Assigning null empties the array, so Count is 0 and Value reads null.
            desk.Layers.Value = null;
            Assert.Equal(0, desk.Layers.Count);
            Assert.Null(desk.Layers.Value);

            Assert.Equal(KnotObjType.PARAMINT, desk.Layers.Category);
            Assert.Equal(KnotObjType.PARAMBOOL, desk.Open.Category);
            // Category is defined only for the shown element types; a double Parameter throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new Parameter<double>("D").Category);
        }

        [Fact]
        public void StringParametersMarkThemselvesAgainstTheirSource()
        {
            var (desk, derived) = DerivedDesk();
            desk.Label.Value = "south";
            Assert.Equal(new[] { "ENTITY.DESK.LABEL:(Value)south→north" }, derived.DifferencesRecollect());
            desk.Label.ValueArray = new[] { "north" };
            Assert.Equal(0, derived.Input.ModificationsCount);
            // Zero elements differ from the source's single one, so Label counts as modified and
            // Value reads null. With two elements, Value throws.
            desk.Label.Fill(0, "x");
            Assert.Equal(1, derived.Input.ModificationsCount);
            Assert.Null(desk.Label.Value);
            desk.Label.Fill(2, "x");
            Assert.Throws<AccessViolationException>(() => desk.Label.Value);
        }

        [Fact]
        public void DoubleParametersHoldValuesInUnitsAndDefaults()
        {
            var (desk, derived) = DerivedDesk();
            var p = desk.Pressure;
            Assert.Null(p.Value);
            // Value reads in the current unit. It is 2e6 while CurrentUnitId is 0 and 2 once it is
            // 1, and writing 3 in unit 1 stores 3e6 in SI.
            p.SetInUnit(2, 1);
            Assert.Equal(2e6, p.GetSI());
            Assert.Equal(2e6, p.Value);
            p.CurrentUnitId = 1;
            Assert.Equal(2, p.Value);
            p.Value = 3;
            Assert.Equal(3e6, p.GetSI());
            // Two values in unit 1 become 1e6 and 2e6 in SI, and Value throws for two elements.
            p.ValueArray = new double[] { 1, 2 };
            Assert.Equal(new[] { 1e6, 2e6 }, p.GetSIRef());
            Assert.Throws<AccessViolationException>(() => p.Value);
            // The source pressure is empty, so nothing follows the arrow. The derived values are
            // written in SI with three decimals.
            Assert.Equal(new[] { "ENTITY.DESK.PRES:(Value)(UnitId=0)1000000.000|2000000.000→" }, derived.DifferencesRecollect());

            // IsDefault compares the SI values with the default: they match after SetDefault, but
            // not once a third value is appended. SetDefault(null) removes the default altogether.
            p.SetDefault(new[] { 1e6, 2e6 });
            Assert.True(p.IsDefault);
            p.AppendInUnit(new double[] { 3 }, 1);
            Assert.False(p.IsDefault);
            p.SetDefault(null);
            Assert.False(p.HasDefault);

            // A null SI array matches the empty source, so the modification count drops to 0.
            p.SetSI((double[])null);
            Assert.Equal(0, derived.Input.ModificationsCount);
            // DataType follows the measure: INT2FLOAT gives int and BOOL2FLOAT gives bool.
            Assert.Equal(CoveredDataType._float, p.DataType);
            Assert.Equal(CoveredDataType._int, new ParameterDouble("I", MeasureEnum.INT2FLOAT).DataType);
            Assert.Equal(CoveredDataType._bool, new ParameterDouble("B", MeasureEnum.BOOL2FLOAT).DataType);
        }

        [Fact]
        public void DataTablesAreRowMajorInEachColumnsUnit()
        {
            var (desk, derived) = DerivedDesk();
            var table = desk.Table;
            table.ResetUnitId(1, 1); // MPa
            // Two columns take five values as two full rows; the trailing 7 is dropped, so Value
            // returns four.
            table.Value = new double[] { 100, 20, 200, 21, 7 };
            Assert.Equal(2, table.RowCount);
            Assert.Equal(new double[] { 100, 20, 200, 21 }, table.Value);
            // The second pressure, 21 in the column's unit, is stored as 21e6 in SI.
            Assert.Equal(21e6, table["PRES"].GetSIRef()[1]);
            Assert.Equal(1, table.CurrentUnitId(1));

            // The DataTable view has one more row than RowCount; the extra row is empty and reads
            // DBNull.
            var dt = table.DataTable;
            Assert.Equal(3, dt.Rows.Count);
            Assert.Equal(200.0, dt.Rows[1]["DEPTH"]);
            Assert.Equal(DBNull.Value, dt.Rows[2]["PRES"]);
            Assert.Equal(1, derived.Input.ModificationsCount);
            // Assigning the table's own DataTable back keeps the values, so the empty row is
            // ignored on the way in.
            table.DataTable = table.DataTable;
            Assert.Equal(new double[] { 100, 20, 200, 21 }, table.Value);

            // Changing the depth column's unit converts what Value returns: the stored 100 now
            // reads 100 / 0.3048.
            table.ResetUnitId(0, 4); // ft
            Assert.Equal(100 / 0.3048, table.Value[0], 9);
            // With the empty row removed and PRES set to 30, the assigned table stores 30e6 in SI.
            // table[1] reaches the PRES column by index.
            dt.Rows.RemoveAt(2);
            dt.Rows[0]["PRES"] = 30.0;
            table.DataTable = dt;
            Assert.Equal(30e6, table[1].GetSIRef()[0]);

            // Null empties the table, which matches the source and leaves no modification.
            table.Value = null;
            Assert.Equal(0, table.RowCount);
            Assert.Equal(0, derived.Input.ModificationsCount);
        }
    }
}
