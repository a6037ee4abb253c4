/*
 * Each of four independent demonstrations in Main prints one line to the console, and they share
 * no state. Only the storage step touches the disk: it works in its own temporary folder and
 * deletes that folder recursively once the result has been read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BRABEREN.CommandSystem;
using BRABEREN.Core;
using BRABEREN.GridSystem;
using BRABEREN.SimResultData;
using BRABEREN.UnitSystem;

// Converts a value between units, evaluates an expression over named measurements, stores a
// simulation result in a database folder and reads it back, and builds a tiny grid.
class Program
{
    /// <summary>
    /// Resolves expression variables by name from a plain dictionary, so an unknown name throws
    /// KeyNotFoundException from the indexer.
    /// </summary>
    class Named : IMeasurementInquirer
    {
        public Dictionary<string, Measurement> Values = new Dictionary<string, Measurement>();
        public Measurement Locate(string name) => Values[name];
    }

    static void Main()
    {
        var pressure = Measure.Convert(MeasureEnum.PRESSURE);
        var units = pressure.getUnitList();
        // getSIData takes a value and the index of its unit in the list from getUnitList, so 25 in
        // unit 1 becomes an SI value; getData then converts that SI value into unit 5 for
        // printing.
        double pascal = pressure.getSIData(25, 1);
        Console.WriteLine($"25 {units[1]} = {pressure.getData(pascal, 5):F2} {units[5]}");

        var named = new Named();
        named.Values["rate"] = new Measurement(MeasureEnum.FLOWRATE_SURF_LIQUID);
        // The three rates are given in unit index 0 of the flow-rate measure, not in SI.
        named.Values["rate"].SetInUnit(new double[] { 10, 20, 30 }, 0);
        named.Values["days"] = new Measurement(MeasureEnum.PUREFLOAT);
        named.Values["days"].SetSI(2);
        // CUMSUM turns the three rates into running totals, and multiplying by the scalar days
        // scales every total.
        var total = Expression.Interpreter("CUMSUM(rate) * days").Excute(named);
        total.GetInUnit(out double[] cumulative, 0);
        Console.WriteLine($"CUMSUM(rate) * days = {string.Join(", ", cumulative)} {total.AvailableUnitStrs[0]}");

        // The GUID in the folder name keeps repeated or parallel runs from sharing a folder.
        var folder = Path.Combine(Path.GetTempPath(), "braberen-quickstart-" + Guid.NewGuid().ToString("N"));
        var result = new SimResult<Quantity>(new DateTime(2024, 1, 1), Measure.DayInTime, 0, 0);
        result.AppendTime(new double[] { 0, 31 });
        var stored = new Replacement<SimResult<Quantity>>(result);
        stored.SetDataBaseInformation(folder);
        // DumpOut writes the wrapped result into the folder and returns the insert mode, which is
        // what gets printed.
        Console.WriteLine($"stored: {stored.DumpOut(BRABEREN.Management.Initiator.SaveInDb, DataPersistenceState.Formal, folder)}");
        // Discard drops the in-memory value, so the next read of Value yields a result loaded from
        // the folder.
        stored.Discard();
        var loaded = stored.Value;
        loaded.GetTime().GetDates(out DateTime[] dates);
        // AppendTime added two steps, so index 1 is the last date.
        Console.WriteLine($"read back: {dates.Length} time steps, the last on {dates[1]:yyyy-MM-dd}");
        Directory.Delete(folder, true);

        // One cell, 100 by 50 by 10, under straight pillars.
        var grid = new CornerPointGrid(1, 1, 1);
        // Each pillar is a top point and a bottom point as x, y, z, running straight down from
        // depth 1000 to 1010 at one corner of the 100 by 50 footprint.
        var coord = new double[] { 0, 0, 1000, 0, 0, 1010, 100, 0, 1000, 100, 0, 1010,
                                   0, 50, 1000, 0, 50, 1010, 100, 50, 1000, 100, 50, 1010 };
        // Four corner depths at 1000 form the top and four at 1010 form the bottom, so the centre
        // should come out at (50, 25, 1005).
        grid.Construction(coord, new double[] { 1000, 1000, 1000, 1000, 1010, 1010, 1010, 1010 });
        grid.Core.GetCpgCellCenter(0, 0, 0, out double x, out double y, out double z);
        Console.WriteLine($"grid of {grid.CellCount} cell, centre at ({x}, {y}, {z})");
    }
}
