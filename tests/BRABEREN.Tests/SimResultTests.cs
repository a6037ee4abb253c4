/*
 * Exercises SimResult, the time-indexed store of simulated quantities, along with its statistics
 * series, grid frames, storage round trip and the shared manager of virtual-quantity templates.
 * Quantities are registered before the first step. After that, each AppendTime is followed by one
 * AppendQuantity per quantity, and Filled builds this two-step state for most tests. Virtual
 * quantities come either from a template in SharedVirtualQuantityManager.Instance or from an
 * expression added directly, and they are evaluated from the real series of the same result.
 * CaseResult installs the result as the first output of a prepared base case, so expressions can
 * also read that case's observed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRABEREN.Core;
using BRABEREN.Management;
using BRABEREN.SimResultData;
using BRABEREN.UnitSystem;
using BRABEREN.Utils;
using Xunit;

namespace BRABEREN.Tests
{
    public class SimResultTests : RegistryTest
    {
        /// <summary>
        /// Fixed start of the time axis. With Measure.DayInTime each time value counts days from
        /// here, so the times 0 and 1 map to T0 and the day after.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 1, 1);

        /// <summary>
        /// Builds a QuantityInfo with pressure as the default measure and import unit 1, which is
        /// MPa in the pressure unit list checked in UnitsTests. An appended 2 is therefore stored
        /// as 2e6 in SI. The external tag is the lower-cased property name, which
        /// NameQueriesAndQuantityInfo expects back.
        /// </summary>
        private static QuantityInfo Info(QuantitySource source, string objectClass, string objectName, string propertyClass,
            string propertyName, MeasureEnum measure = MeasureEnum.PRESSURE, short importUnitId = 1) => new QuantityInfo
        {
            source = source,
            objectClass = objectClass,
            objectName = objectName,
            propertyClass = propertyClass,
            propertyName = propertyName,
            measure = measure,
            importUnitId = importUnitId,
            externalTag = propertyName.ToLower(),
        };

        /// <summary>
        /// Oil and Water differ only in property name and share object class, object name and
        /// property class. Pres has a different source and is added as a grid quantity, with one
        /// three-cell frame per step.
        /// </summary>
        private static readonly QuantityInfo Oil = Info(QuantitySource.SummDynamic, "WELL", "P1", "RATE", "OIL");
        private static readonly QuantityInfo Water = Info(QuantitySource.SummDynamic, "WELL", "P1", "RATE", "WATER");
        private static readonly QuantityInfo Pres = Info(QuantitySource.MeshDynamic, "GRID", "MAIN", "STATE", "PRES");

        /// <summary>
        /// Reads every SI value of a quantity or frame through the out-parameter overload of GetSI.
        /// </summary>
        private static double[] SI(IPhysicalValue q)
        {
            q.GetSI(out double[] v);
            return v;
        }

        /// <summary>A base case in Deck whose first output answers from the result.</summary>
        private static SimResult<Quantity> CaseResult() => CaseResult(out _);

        /// <summary>
        /// The study is prepared to evolve before the result is created and attached. The result
        /// carries the study's serial number and is wrapped in a Replacement as the first output's
        /// result, which is how the virtual-quantity tests below reach the study's observed values.
        /// </summary>
        private static SimResult<Quantity> CaseResult(out Study study)
        {
            study = BaseCase();
            study.PrepareToEvolve();
            var result = new SimResult<Quantity>(T0, Measure.DayInTime, study.SerialNumber, 0);
            ((Output)study.Output(0)).Result = new Replacement<SimResult<Quantity>>(result);
            return result;
        }

        /// <summary>Oil and water rates in MPa and pressure frames, over two days.</summary>
        private static SimResult<Quantity> Filled(SimResult<Quantity> result)
        {
            // Every quantity is registered before the first AppendTime, because AddQuantity throws
            // once steps exist. After each time value, each series gets one entry: a single rate,
            // or a whole frame for Pres. The SI series that result are Oil 2e6, 3e6; Water 1e6,
            // 1e6; Pres [1e6, 2e6, 3e6] and [6e6, 4e6, 5e6]. Arrays and lists are mixed so that
            // both overloads are used.
            result.AddQuantity(new StatisticsQuantityActual(Oil));
            result.AddQuantity(new StatisticsQuantityActual(Water));
            result.AddQuantity(new GridBasedQuantityActual(Pres));
            result.AppendTime(new double[] { 0 });
            result.AppendQuantity(Oil.fullname, new double[] { 2 });
            result.AppendQuantity(Water.fullname, new double[] { 1 });
            result.AppendQuantity(Pres.fullname, new double[] { 1, 2, 3 });
            result.AppendTime(new List<double> { 1 });
            result.AppendQuantity(Oil.fullname, new double[] { 3 });
            result.AppendQuantity(Water.fullname, new List<double> { 1 });
            result.AppendQuantity(Pres.fullname, new double[] { 6, 4, 5 });
            return result;
        }

        [Fact]
        public void RealQuantitiesAreAddedBeforeTheFirstStepAndAppendedAlongTheTimeAxis()
        {
            // Count is the number of time steps, here two.
            var result = Filled(new SimResult<Quantity>(T0, Measure.DayInTime, 0, 0));
            Assert.Equal(2, result.Count);
            Assert.Equal(new double[] { 2e6, 3e6 }, SI((StatisticsQuantity)result.GetQuantity(Oil.fullname)));
            // Adding a new quantity after steps exist throws, and so does appending to Oil a
            // second time for the same step. An unregistered name throws KeyNotFoundException
            // instead.
            Assert.Throws<Exception>(() => result.AddQuantity(new StatisticsQuantityActual(Info(QuantitySource.SummDynamic, "WELL", "P2", "RATE", "OIL"))));
            Assert.Throws<Exception>(() => result.AppendQuantity(Oil.fullname, new double[] { 1 }));
            Assert.Throws<KeyNotFoundException>(() => result.AppendQuantity("SDCA:X:Y:Z:W", new double[] { 1 }));

            // Adding a name that is already registered is not an error. AddQuantity returns the
            // full name and keeps the first instance.
            var fresh = new SimResult<Quantity>(T0, Measure.DayInTime, 0, 0);
            var first = new StatisticsQuantityActual(Oil);
            fresh.AddQuantity(first);
            Assert.Equal(Oil.fullname, fresh.AddQuantity(new StatisticsQuantityActual(Oil)));
            Assert.Same(first, fresh.GetQuantity(Oil.fullname));

            // The day counts 0 and 1 become T0 and the day after it.
            result.GetTime().GetDates(out DateTime[] dates);
            Assert.Equal(new[] { T0, T0.AddDays(1) }, dates);
            Assert.Equal(T0, result.GetTime().StartTime);
        }

        [Fact]
        public void NameQueriesAndQuantityInfo()
        {
            var result = Filled(new SimResult<Quantity>(T0, Measure.DayInTime, 0, 0));
            // All name queries follow registration order. The object-class, object-name and
            // property-class lists drop repeats, so the two WELL rates give a single WELL ahead of
            // GRID.
            Assert.Equal(new[] { Oil.fullname, Water.fullname, Pres.fullname }, result.GetQuantitiesFullname());
            Assert.Equal(new[] { Oil.fullname, Water.fullname, Pres.fullname }, result.GetRealQuantitiesFullname());
            Assert.Equal(new[] { "oil", "water", "pres" }, result.GetQuantitiesExternalTag());
            Assert.Equal(new[] { Oil.fullname, Water.fullname }, result.GetQuantitiesInObjectClass("WELL"));
            Assert.Equal(new[] { "OIL", "WATER" }, result.GetPropertyNameInPropertyClass("RATE"));
            Assert.Equal(new[] { "WELL", "GRID" }, result.GetQuantitiesObjectClass());
            Assert.Equal(new[] { "P1", "MAIN" }, result.GetQuantitiesObjectName());
            Assert.Equal(new[] { "RATE", "STATE" }, result.GetQuantitiesPropertyClass());
            Assert.Equal(new[] { "OIL", "WATER", "PRES" }, result.GetQuantitiesPropertyName());
            Assert.Equal(MeasureEnum.PRESSURE, result.GetQuantityInfo(Pres.fullname).measure);
            // An unknown name gives back a default info whose object class is null, rather than
            // throwing.
            Assert.Null(result.GetQuantityInfo("SDCA:X:Y:Z:W").objectClass);

            // GetQuantity returns null for an unknown name, for a string too short to parse, for
            // null, and for an SDCI name that no virtual template matches.
            Assert.Null(result.GetQuantity("SDCA:X:Y:Z:W"));
            Assert.Null(result.GetQuantity("SDC"));
            Assert.Null(result.GetQuantity(null));
            Assert.Null(result.GetQuantity("SDCI:X:Y:Z:W"));
            // RemoveQuantity returns false for a real quantity as well as for an unknown name.
            Assert.False(result.RemoveQuantity(Oil.fullname));
            Assert.False(result.RemoveQuantity("SDCI:X:Y:Z:W"));
        }

        [Fact]
        public void InitializeClearAndTheIndexMap()
        {
            var result = new SimResult<Quantity>(T0, Measure.DayInTime, 0, 0);
            result.AddQuantity(new StatisticsQuantityActual(Oil));
            result.AddQuantity(new StatisticsQuantityActual(Water));
            // Three time values arrive at once, while Water gets no values before Initialize.
            result.AppendTime(new double[] { 0, 1, 2 });
            result.AppendQuantity(Oil.fullname, new double[] { 1, 2, 3 });
            // Initialize gives Water one zero per existing step and records 7 for it in the
            // presented map.
            result.Initialize(Water.fullname, 7);
            Assert.Equal(new double[] { 0, 0, 0 }, SI((StatisticsQuantity)result.GetQuantity(Water.fullname)));
            Assert.Equal(7, result.GetRealQuantitiesPresented()[Water.fullname]);

            // The first call with a given count reports that a reread is needed, and the same
            // count again does not. After Clear it reports true again.
            Assert.True(result.IsRereadNeeded(3));
            Assert.False(result.IsRereadNeeded(3));
            // Clear empties the time axis, the values and the presented map, but keeps the
            // registered quantities. That is why appending to Oil right afterwards still works.
            result.Clear();
            Assert.Equal(0, result.Count);
            Assert.Equal(0, result.GetQuantity(Oil.fullname).Count);
            Assert.Empty(result.GetRealQuantitiesPresented());
            Assert.True(result.IsRereadNeeded(3));
            result.AppendTime(new double[] { 5 });
            result.AppendQuantity(Oil.fullname, new double[] { 4 });

            // Each of the 5 global indices is mapped to its position in the remaining list: 4 sits
            // at position 0 and 1 at position 1. Every other index gets uint.MaxValue. A null list
            // leaves no map at all.
            result.CreatMapStructure(5, new uint[] { 4, 1 });
            Assert.Equal(new[] { uint.MaxValue, 1u, uint.MaxValue, uint.MaxValue, 0u }, result.Global2RemainingIndex);
            result.CreatMapStructure(5, null);
            Assert.Null(result.Global2RemainingIndex);
        }

        [Fact]
        public void StatisticsQuantitiesTakeTheImportUnitAndKeepTheirExtremes()
        {
            // Oil's import unit is MPa, so Append scales by 1e6: 2, 5 and -1 become 2e6, 5e6 and
            // -1e6. The extremes are kept as pressure measurements.
            var q = new StatisticsQuantityActual(Oil);
            q.Append(new double[] { 2, 5 });
            q.Append(new double[] { -1 });
            Assert.Equal(new[] { 2e6, 5e6, -1e6 }, SI(q));
            Assert.Equal(5e6, q.MaxValue.GetSI());
            Assert.Equal(-1e6, q.MinValue.GetSI());
            Assert.Equal(MeasureEnum.PRESSURE, q.MinValue.MeasureTag);
            // Fill takes SI values and replaces the contents. Fill(2, 4) leaves two values of 4,
            // not 4e6, where there were three.
            q.Fill(2, 4);
            Assert.Equal(new double[] { 4, 4 }, SI(q));
            // Scalar SetSI and appends in an explicit unit are refused; values come in through
            // Append in the import unit.
            Assert.Throws<NotSupportedException>(() => q.SetSI(1));
            Assert.Throws<NotSupportedException>(() => q.AppendInUnit(new double[] { 1 }, 0));

            // With no values, both extremes are NaN rather than zero.
            var empty = new StatisticsQuantityActual(Water);
            Assert.True(double.IsNaN(empty.MinValue.GetSI()));
            Assert.True(double.IsNaN(empty.MaxValue.GetSI()));
        }

        [Fact]
        public void GridQuantitiesKeepReadOnlyFramesAndWidenTheirLimits()
        {
            var q = new GridBasedQuantityActual(Pres);
            // Each Append adds one frame and widens the quantity's limits. After [1,2,3] they are
            // 1e6 and 3e6, and after [6,4,5] and [0.5,2,2] they reach 0.5e6 and 6e6. Frame 0 keeps
            // its own 1e6 to 3e6.
            q.Append(new double[] { 1, 2, 3 });
            Assert.Equal(1e6, q.MinValue.GetSI());
            Assert.Equal(3e6, q.MaxValue.GetSI());
            q.Append(new double[] { 6, 4, 5 });
            q.Append(new double[] { 0.5, 2, 2 });
            Assert.Equal(0.5e6, q.MinValue.GetSI());
            Assert.Equal(6e6, q.MaxValue.GetSI());
            Assert.Equal(3, q.Count);
            Assert.Equal(1e6, q.Get(0).MinValue.GetSI());
            Assert.Equal(3e6, q.Get(0).MaxValue.GetSI());

            var frame = q.Get(1);
            // A stored frame reads back in MPa as the appended numbers, has its own minimum of
            // 4e6, and is not marked modified.
            frame.GetInUnit(out double[] mpa, 1);
            Assert.Equal(new double[] { 6, 4, 5 }, mpa);
            Assert.Equal(4e6, frame.MinValue.GetSI());
            Assert.False(frame.Modified);
            // Indices outside 0 to Count-1 throw IndexOutOfRangeException at either end.
            Assert.Throws<IndexOutOfRangeException>(() => q.Get(3));
            Assert.Throws<IndexOutOfRangeException>(() => q.Get(-1));

            // Every way of writing to a stored frame throws. Assert.Throws checks the exact type,
            // so each of these throws System.Exception itself.
            var readOnly = new Action[]
            {
                () => frame.Fill(1, 1), () => frame.SetSI(1), () => frame.SetSI(new double[] { 1 }),
                () => frame.SetInUnit(1, 0), () => frame.SetInUnit(new double[] { 1 }, 0),
                () => frame.SetInUnit(new List<double> { 1 }, 0), () => frame.AppendInUnit(new double[] { 1 }, 0),
                () => frame.AppendInUnit(new List<double> { 1 }, 0), () => frame.Append(new double[] { 1 }),
            };
            foreach (var write in readOnly) Assert.Throws<Exception>(write);
        }

        [Fact]
        public void AResultAndItsFramesAreStoredAndReadBack()
        {
            // db.Path serves as the storage location for the save and every reload below.
            using var db = new DbFolder();
            var result = Filled(new SimResult<Quantity>(T0, Measure.DayInTime, 0, 0));
            var stored = new Replacement<SimResult<Quantity>>(result);
            stored.SetDataBaseInformation(db.Path);
            // The first save of the result reports DataInsertMode.Add.
            Assert.Equal(DataInsertMode.Add, stored.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path));

            // Handing the storage information down to the quantities lets a grid quantity drop its
            // frames with Discard and read them again. Get(1) then returns a new frame object that
            // still holds 6e6, 4e6 and 5e6.
            result.DataBaseInformationDistribute(db.Path);
            var grid = (GridBasedQuantityActual)result.GetQuantity(Pres.fullname);
            var frame = grid.Get(1);
            grid.Discard();
            Assert.NotSame(frame, grid.Get(1));
            Assert.Equal(new[] { 6e6, 4e6, 5e6 }, SI(grid.Get(1)));

            // Discarding the Replacement and cleaning the cache makes Value load a new SimResult
            // from storage. That copy must hold both the grid frames and the statistics series.
            stored.Discard();
            CachingSystem.CleanUp();
            var loaded = stored.Value;
            Assert.NotSame(result, loaded);
            Assert.Equal(new[] { 1e6, 2e6, 3e6 }, SI(((GridBasedQuantity)loaded.GetQuantity(Pres.fullname)).Get(0)));
            Assert.Equal(new double[] { 2e6, 3e6 }, SI((StatisticsQuantity)loaded.GetQuantity(Oil.fullname)));
        }

        [Fact]
        public void TheManagerKeepsTemplatesAndMatchesWildcards()
        {
            // The manager is a single shared instance. Count being 2 after two adds shows the test
            // expects it to start empty.
            var manager = SharedVirtualQuantityManager.Instance;
            // The templates use ¡ in the object name and ¿ in the object class as wildcards.
            // Property class and name are left empty. The manager sets the class to CUSTOM, marks
            // the info isolated and generates a property name, and lookups use that generated name
            // while the tag is kept beside it.
            var byName = Info(QuantitySource.SummDynamic, "WELL", "¡", "", "", MeasureEnum.UNDETERMINED);
            var byBoth = Info(QuantitySource.MeshDynamic, "¿", "¡", "", "", MeasureEnum.UNDETERMINED);
            manager.Add(byName, "twice", "SDCA:WELL:¡:RATE:OIL*2");
            manager.Add(byBoth, "half", "MDCA:¿:¡:STATE:PRES/2");
            Assert.Equal(2, manager.Count);
            var twice = manager[0].Qi;
            Assert.Equal("CUSTOM", twice.propertyClass);
            Assert.True(twice.isIsolated);
            Assert.Equal(new[] { (twice.propertyName, "twice") }, manager.PropertySelect(QuantitySource.SummDynamic));
            Assert.Empty(manager.PropertySelect(QuantitySource.MeshStatic));

            // An SDCI lookup whose object class and generated property name fit a template returns
            // a virtual statistics quantity, and the object given as P‡1 comes back as P-1. A
            // GROUP object does not fit the WELL template, and the same name under SDCA is not
            // found.
            Assert.True(manager.FindQuantity($"SDCI:WELL:P‡1:CUSTOM:{twice.propertyName}", out Quantity q));
            Assert.IsType<StatisticsQuantityVirtual>(q);
            Assert.Equal("P-1", q.ObjectName);
            Assert.False(manager.FindQuantity($"SDCI:GROUP:P1:CUSTOM:{twice.propertyName}", out q));
            Assert.False(manager.FindQuantity($"SDCA:WELL:P1:CUSTOM:{twice.propertyName}", out _));
            Assert.False(manager.FindQuantity(null, out _));
            var half = manager[1].Qi.propertyName;
            // The mesh template, with wildcards in both places, matches GRID:MAIN and yields a
            // grid-based virtual quantity.
            Assert.True(manager.FindQuantity($"MDCI:GRID:MAIN:CUSTOM:{half}", out q));
            Assert.IsType<GridBasedQuantityVirtual>(q);

            // Reset replaces the tag and expression of template 0 and gives it a new generated
            // property name.
            manager.Reset(0, byName, "thrice", "SDCA:WELL:¡:RATE:OIL*3");
            Assert.Equal("thrice", manager[0].Tag);
            Assert.NotEqual(twice.propertyName, manager[0].Qi.propertyName);
            // Once Remove(1) succeeds, names built on the mesh template no longer resolve.
            Assert.True(manager.Remove(1));
            Assert.Equal(1, manager.Count);
            Assert.False(manager.FindQuantity($"MDCI:GRID:MAIN:CUSTOM:{half}", out _));

            // Add accepts a template whose expression ends in a dangling operator. Looking it up
            // fails, though, and leaves the out value null.
            manager.Add(Info(QuantitySource.SummDynamic, "GROUP", "¡", "", "", MeasureEnum.UNDETERMINED), "bad", "SDCA:GROUP:¡:RATE:OIL*");
            Assert.False(manager.FindQuantity($"SDCI:GROUP:G1:CUSTOM:{manager[1].Qi.propertyName}", out q));
            Assert.Null(q);
        }

        [Fact]
        public void AVirtualStatisticsQuantityIsEvaluatedAgainstItsCase()
        {
            var result = CaseResult(out Study study);
            var observed = Oil;
            observed.isObservedQuantity = true;
            study.In.Observed[observed.fullname] = Named.Make(MeasureEnum.PRESSURE, 1e6);
            // The expression doubles Oil and subtracts its SDHA counterpart, which resolves here
            // to the 1e6 observed value set on the study.
            SharedVirtualQuantityManager.Instance.Add(Info(QuantitySource.SummDynamic, "WELL", "¡", "", "", MeasureEnum.UNDETERMINED),
                "misfit", "SDCA:WELL:¡:RATE:OIL*2-SDHA:WELL:¡:RATE:OIL");
            var name = $"SDCI:WELL:P1:CUSTOM:{SharedVirtualQuantityManager.Instance[0].Qi.propertyName}";
            Filled(result);

            // The virtual quantity is created on first request, and the same instance is returned
            // on the next one.
            var misfit = (StatisticsQuantity)result.GetQuantity(name);
            Assert.Same(misfit, result.GetQuantity(name));
            // 2 × 2e6 − 1e6 = 3e6 and 2 × 3e6 − 1e6 = 5e6.
            Assert.Equal(new double[] { 3e6, 5e6 }, SI(misfit));

            // A new step extends the virtual series without requesting it again: 2 × 4e6 − 1e6 =
            // 7e6, which also becomes the maximum.
            result.AppendTime(new double[] { 2 });
            result.AppendQuantity(Oil.fullname, new double[] { 4 });
            result.AppendQuantity(Water.fullname, new double[] { 1 });
            result.AppendQuantity(Pres.fullname, new double[] { 1, 1, 1 });
            Assert.Equal(new double[] { 3e6, 5e6, 7e6 }, SI(misfit));
            Assert.Equal(7e6, misfit.MaxValue.GetSI());
        }

        [Fact]
        public void AnAddedVirtualQuantityReplacesItsNamesakeAndIsBoundToTheCase()
        {
            var result = Filled(CaseResult());
            var info = Oil;
            info.isIsolated = true;
            result.AddQuantity(new StatisticsQuantityVirtual(info, "SDCA:WELL:P1:RATE:OIL+SDCA:WELL:P1:RATE:WATER"));
            var difference = new StatisticsQuantityVirtual(info, "SDCA:WELL:P1:RATE:OIL-SDCA:WELL:P1:RATE:WATER");
            // The second virtual quantity with the same info replaces the first, so the result
            // holds three real quantities plus one virtual one. The replacement evaluates Oil
            // minus Water: 2e6 − 1e6 = 1e6 and 3e6 − 1e6 = 2e6.
            result.AddQuantity(difference);
            Assert.Equal(4, result.GetQuantitiesFullname().Length);
            Assert.Equal(3, result.GetRealQuantitiesFullname().Length);
            Assert.Equal(new double[] { 1e6, 2e6 }, SI(difference));

            // A virtual quantity can be removed once; the second attempt finds nothing.
            Assert.True(result.RemoveQuantity(info.fullname));
            Assert.False(result.RemoveQuantity(info.fullname));
            Assert.Equal(3, result.GetQuantitiesFullname().Length);
        }

        [Fact]
        public void AVirtualGridQuantityTakesEachStepsFrameAndItsLimits()
        {
            var result = CaseResult();
            SharedVirtualQuantityManager.Instance.Add(Info(QuantitySource.MeshDynamic, "¿", "¡", "", "", MeasureEnum.UNDETERMINED),
                "half", "MDCA:¿:¡:STATE:PRES/2");
            // The template halves pressure, and the name is built from the property name generated
            // for template 0.
            var name = $"MDCI:GRID:MAIN:CUSTOM:{SharedVirtualQuantityManager.Instance[0].Qi.propertyName}";
            // Requested before the steps come in, its step count follows the time axis.
            var half = (GridBasedQuantity)result.GetQuantity(name);
            Filled(result);

            Assert.Equal(2, half.Count);
            // Frame 1 is evaluated first: [6e6, 4e6, 5e6] / 2 = [3e6, 2e6, 2.5e6]. The quantity's
            // limits are then just that frame's 2e6 and 3e6. Evaluating frame 0 afterwards lowers
            // the minimum to 0.5e6, so the limits widen as frames are evaluated.
            Assert.Equal(new[] { 3e6, 2e6, 2.5e6 }, SI(half.Get(1)));
            Assert.Equal(2e6, half.MinValue.GetSI());
            Assert.Equal(3e6, half.MaxValue.GetSI());
            Assert.Equal(new[] { 0.5e6, 1e6, 1.5e6 }, SI(half.Get(0)));
            Assert.Equal(0.5e6, half.MinValue.GetSI());
            Assert.Equal(3e6, half.MaxValue.GetSI());
            // Each frame keeps its own limits, separate from those of the whole quantity.
            Assert.Equal(3e6, half.Get(1).MaxValue.GetSI());
            Assert.Equal(2e6, half.Get(1).MinValue.GetSI());
            // A frame read back from its serialized form is evaluated again.
            Assert.Equal(new[] { 3e6, 2e6, 2.5e6 }, SI(half.Get(1).DeepCopyByBinary()));
            // There are only as many frames as time steps, so index 2 is out of range.
            Assert.Throws<IndexOutOfRangeException>(() => half.Get(2));
        }
    }
}
