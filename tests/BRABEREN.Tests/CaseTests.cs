/*
 * Runs cases through Deck. It covers deriving from the activated base and recording edits as
 * differences, refreshing stale clones, and rejecting edits against a source held in memory or in
 * the store. It also covers counting and running enumerated subcases, evolving base versions,
 * copying into a new family, the Deck registry, a database round trip and serial-number lookup in
 * the cache. Every test starts from registries emptied by RegistryTest, and several empty Knot and
 * CachingSystem partway through to force objects to be read back.
 */
using System;
using System.IO;
using System.Linq;
using BRABEREN.Core;
using BRABEREN.KnotSystem;
using BRABEREN.Management;
using BRABEREN.Management.Software;
using BRABEREN.Utils;
using Xunit;

namespace BRABEREN.Tests
{
    public class CaseTests : RegistryTest
    {
        [Fact]
        public void ADerivedCaseRecordsItsEditsAgainstTheActivatedBase()
        {
            var baseCase = BaseCase();
            var derived = Derived(baseCase);
            Assert.Equal(CaseType.DerivativeCase, derived.Category);
            Assert.Equal(baseCase.CaseFamilyIdentifyNumber, derived.CaseFamilyIdentifyNumber);
            // A derived case keeps its base's family but gets its own serial number and its own
            // input.
            Assert.NotEqual(baseCase.SerialNumber, derived.SerialNumber);
            Assert.NotSame(baseCase.Input, derived.Input);
            // Repeated reads return the same input object as long as the base has not changed.
            Assert.Same(derived.Input, derived.Input);
            Assert.Equal("north", derived.In.Desk.Label.Value);

            // 5 in pressure unit 1 is stored as 5,000,000 in SI, which is the value the difference
            // string shows against unit id 0.
            derived.In.Desk.Pressure.SetInUnit(5, 1);
            Assert.Equal(1, derived.Input.ModificationsCount);
            // A difference names the knot's full path and what changed, gives the new value, and
            // after the arrow gives the base value, which is empty here because the base pressure
            // was never set.
            Assert.Equal(new[] { "ENTITY.DESK.PRES:(Value)(UnitId=0)5000000.000→" }, derived.DifferencesRecollect());
            // The edit stays in the derived copy, so the base pressure is still null.
            Assert.Null(baseCase.In.Desk.Pressure.Value);
            Assert.Empty(baseCase.DifferencesRecollect());
            // A derived case cannot itself be derived, so Derive returns null.
            Assert.Null(derived.Derive(CaseType.DerivativeCase));
        }

        [Fact]
        public void AStaleCloneIsRefreshedWhenTheBaseChangesLater()
        {
            var baseCase = BaseCase();
            var derived = Derived(baseCase);
            var clone = derived.In;
            clone.Desk.Label.Value = "south";
            // The pause makes the base change happen strictly later than the clone's edit.
            System.Threading.Thread.Sleep(2);

            var well = new Well();
            // The new Well is sealed before it is added, the way a caller would add it.
            well.Modified = false;
            baseCase.In.Desk.AddEntity(well);
            // The change to the base replaces the derived input with a fresh clone: it has both
            // wells, and the "south" edit on the stale clone is not carried over.
            Assert.NotSame(clone, derived.In);
            Assert.Equal(2, derived.In.Desk.EntitySize());
            Assert.Equal("north", derived.In.Desk.Label.Value);
        }

        [Fact]
        public void RejectedEditsTakeTheSourceValueBack()
        {
            var derived = Derived(BaseCase());
            var desk = derived.In.Desk;
            desk.Layers.Value = 7;
            desk.Label.Value = "east";
            // Each changed knot counts once, so the two edits give 2.
            Assert.Equal(2, derived.Input.ModificationsCount);

            // RejectModis replaces each edited knot with a copy from the source: the old Layers
            // object loses its parent, and a new LAYERS child holding 3 takes its place under the
            // Desk.
            derived.Input.RejectModis();
            Assert.Equal(0, derived.Input.ModificationsCount);
            // The desk.Layers field still points to the orphaned knot, so the live one has to be
            // found through Children.
            Assert.Null(desk.Layers.Parent);
            var layers = desk.Children.OfType<Parameter<int>>().Single(k => k.Name == "LAYERS");
            Assert.Equal(3, layers.Value);
            Assert.Same(desk, layers.Parent);
            Assert.Equal("north", desk.Children.OfType<ParameterString>().Single().Value);
            Assert.Empty(derived.DifferencesRecollect());
        }

        [Fact]
        public void EditsAreRejectedAgainstASourceReadFromTheStore()
        {
            using var db = new DbFolder();
            var baseCase = BaseCase();
            var derived = Derived(baseCase);
            // Stores the base Desk in the folder under its serial number.
            DbService.AddObject(baseCase.In.Desk.SerialNumber, baseCase.In.Desk, db.Path);
            derived.In.Desk.Layers.Value = 7;
            // The binary copy and the emptied knot cache leave the folder in Db as the only place
            // where the source Desk can be found.
            var copy = (Input)derived.Input.DeepCopyByBinary();
            copy.Db = db.Path;
            Knot.CleanUp();

            // Rejecting on the copy reads the base Desk from the store and restores LAYERS to 3.
            copy.Desk.RejectModis();
            Assert.Equal(0, copy.Desk.ModificationsCount);
            Assert.Equal(3, copy.Desk.Children.OfType<Parameter<int>>().Single(k => k.Name == "LAYERS").Value);
        }

        /// <summary>
        /// Activates Perm and Skin and gives each its list of values; only activated variables take
        /// part in VariableCheck and PrepareToEvolve.
        /// </summary>
        private static Study WithEnumerations(double[] perm, double[] skin)
        {
            var study = BaseCase();
            var desk = study.In.Desk;
            desk.Perm.Activate();
            desk.Perm.EnumValues = perm;
            desk.Skin.Activate();
            desk.Skin.EnumValues = skin;
            return study;
        }

        [Fact]
        public void VariableCheckCountsTheEnumeratedValues()
        {
            Assert.True(BaseCase().VariableCheck(out int single));
            // With no activated variables there is a single run.
            Assert.Equal(1, single);

            var study = WithEnumerations(new[] { 1e-12, 2e-12 }, new double[] { 1, 2 });
            Assert.True(study.VariableCheck(out int count));
            // Two activated lists, each of length 2, give two runs.
            Assert.Equal(2, count);

            study.In.Desk.Skin.EnumValues = new double[] { 1, 2, 3 };
            // Lists of different lengths, 2 and 3 or 3 and 2, fail the check.
            Assert.False(study.VariableCheck(out count));
            study.In.Desk.Perm.EnumValues = new[] { 1e-12, 2e-12, 3e-12 };
            study.In.Desk.Skin.EnumValues = new double[] { 1, 2 };
            Assert.False(study.VariableCheck(out count));
            study.In.Desk.Perm.EnumValues = new[] { 1e-12, 2e-12 };
            study.In.Desk.Skin.EnumValues = new double[] { 1, 2, 3 };
            // A suppressed variable is left out of the check, so Perm's two values alone set the
            // count.
            study.In.Desk.Skin.IsSuppressed = true;
            Assert.True(study.VariableCheck(out count));
            Assert.Equal(2, count);

            // An activated variable with no values fails the check.
            study.In.Desk.Perm.EnumValues = null;
            Assert.False(study.VariableCheck(out _));
        }

        [Fact]
        public void SubcasesRunEachEnumeratedValueAndGiveTheValueBack()
        {
            var study = WithEnumerations(new[] { 1e-12, 2e-12 }, new double[] { 1, 2 });
            study.In.Desk.Skin.IsSuppressed = true;
            study.In.Desk.Skin.EnumValues = null;
            // No subcase outputs exist before PrepareToEvolve, so Output(0) is out of range.
            Assert.Throws<IndexOutOfRangeException>(() => study.Output(0));

            study.PrepareToEvolve();
            // Skin is suppressed and has no values, so Perm's two values make two subcases;
            // indices 2 and -1 are out of range.
            Assert.Equal(2, study.SubCaseCount);
            Assert.NotSame(study.Output(0), study.Output(1));
            Assert.Throws<IndexOutOfRangeException>(() => study.Output(2));
            Assert.Throws<IndexOutOfRangeException>(() => study.Output(-1));

            Assert.True(study.PreSimProcessing());
            // The subcases run out of order, so each must set its own Perm: subcase 1 implements
            // 2e-12 and subcase 0 implements 1e-12, while Skin keeps its SI value of 0.
            Assert.True(study.SubcaseExecution(1));
            Assert.True(study.SubcaseExecution(0));
            Assert.Equal(new[] { 2e-12 }, ((Output)study.Output(1)).Implemented);
            Assert.Equal(new[] { 1e-12 }, ((Output)study.Output(0)).Implemented);
            Assert.Equal(0, study.In.Desk.Skin.GetSI());

            using var db = new DbFolder();
            Directory.CreateDirectory(db.Path);
            var script = Path.Combine(db.Path, "case.txt");
            Assert.True(study.SubcaseExport(script, 0));
            // The export of subcase 0 goes through Dump2ExternalScript with that subcase's Perm
            // and an output holding one implemented value.
            Assert.Equal("north 1E-12 1", File.ReadAllText(script));

            Assert.True(study.PostSimProcessing());
            // PostSimProcessing restores Perm to the 1e-13 set by the constructor.
            Assert.Equal(1e-13, study.In.Desk.Perm.GetSI());

            var before = study.Output(0);
            study.In.Desk.Perm.EnumValues = new[] { 1e-12, 2e-12, 3e-12 };
            study.PrepareToEvolve();
            Assert.Equal(3, study.SubCaseCount);
            // Preparing again with three values builds fresh outputs.
            Assert.NotSame(before, study.Output(0));
            study.In.Desk.Skin.IsSuppressed = false;
            // Unsuppressing Skin, which has no values, leaves the count at three.
            study.PrepareToEvolve();
            Assert.Equal(3, study.SubCaseCount);
        }

        [Fact]
        public void CompleteCheckRunsTheLogicAndIntegrityChecks()
        {
            var study = BaseCase();
            Assert.True(study.CompleteCheck());
            // Clearing the Well's Complete flag fails its IntegrityCheck, and CompleteCheck
            // reaches that check.
            study.In.Desk.Well.Complete = false;
            Assert.False(study.CompleteCheck());
        }

        [Fact]
        public void EvolutionMakesANewBaseVersionInTheFamily()
        {
            var study = BaseCase();
            long first = study.SerialNumber;
            var firstInput = study.Input;
            long family = study.CaseFamilyIdentifyNumber;

            // With false, the call returns 9, keeps the case's serial number, and swaps in a new
            // input with a serial number of its own.
            Assert.Equal(9, study.PostTreatmentToEvolve(false));
            Assert.Equal(first, study.SerialNumber);
            Assert.NotSame(firstInput, study.Input);
            Assert.NotEqual(firstInput.SerialNumber, study.Input.SerialNumber);

            // The default call makes a new base version: a new serial number, appended to the
            // family's base list and activated, under which Deck returns the same object.
            long second = study.PostTreatmentToEvolve();
            Assert.NotEqual(first, second);
            Assert.Equal(second, study.SerialNumber);
            var caseFamily = Deck.Instance.GetCaseFamily(family);
            Assert.Equal(new[] { first, second }, caseFamily.BaseCaseSnList);
            Assert.Equal(second, caseFamily.ActivatedBaseCaseSn);
            Assert.Same(study, Deck.Instance.GetSingleCase(second));

            // The evolved input records its edits against the version before.
            study.In.Desk.Label.Value = "west";
            // The difference shows the new label and, after the arrow, "north" from the previous
            // version.
            Assert.Equal(new[] { "ENTITY.DESK.LABEL:(Value)west→north" }, study.DifferencesRecollect());
            var derived = Derived(study);
            Assert.Equal("west", derived.In.Desk.Label.Value);
            // Calling PostTreatmentToEvolve on a derived case returns 9.
            Assert.Equal(9, derived.PostTreatmentToEvolve());
        }

        [Fact]
        public void ACopyStartsANewFamily()
        {
            var study = BaseCase();
            study.In.Desk.Label.Value = "west";
            var copy = (Study)study.Copy();
            // A copy gets a new family, serial number and input serial number, but keeps the
            // edited label.
            Assert.NotEqual(study.CaseFamilyIdentifyNumber, copy.CaseFamilyIdentifyNumber);
            Assert.NotEqual(study.SerialNumber, copy.SerialNumber);
            Assert.NotEqual(study.Input.SerialNumber, copy.Input.SerialNumber);
            Assert.Equal("west", copy.In.Desk.Label.Value);
            Deck.Instance.InsertBaseCase(copy);
            // Count counts families: the original family and the copy's family.
            Assert.Equal(2, Deck.Instance.Count);
            // Copy returns null for a derived case.
            Assert.Null(Derived(study).Copy());
        }

        [Fact]
        public void TheDeckKeepsFamiliesAndCases()
        {
            var study = BaseCase();
            var family = Deck.Instance.GetCaseFamily(study.CaseFamilyIdentifyNumber);
            Assert.Equal(study.CaseFamilyIdentifyNumber, family.IdentifyNumber);
            Assert.Equal(new[] { study.SerialNumber }, family.BaseCaseSnList);
            // Inserting the same base twice throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Deck.Instance.InsertBaseCase(study));

            var derived = Derived(study);
            Assert.Equal(new[] { derived.SerialNumber }, family.DerivativeCaseSnList);
            // InsertDerivativeCase refuses a case that is not derived.
            var err = Assert.Throws<Exception>(() => Deck.Instance.InsertDerivativeCase(family.IdentifyNumber, new Study()));
            Assert.Equal("Only derived case can be added.", err.Message);
            // Only a base-case serial number can be activated; the setter throws and the activated
            // serial number is unchanged.
            Assert.Throws<Exception>(() => family.ActivatedBaseCaseSn = derived.SerialNumber);
            Assert.Equal(study.SerialNumber, family.ActivatedBaseCaseSn);

            var other = new Study();
            Deck.Instance.InsertBaseCase(other);
            Assert.Equal(new[] { study.CaseFamilyIdentifyNumber, other.CaseFamilyIdentifyNumber }, Deck.Instance.GetFamilySerialNumbers());
            // Serial numbers come in insertion order, and a family's derived case follows its
            // base.
            Assert.Equal(new[] { study.SerialNumber, derived.SerialNumber, other.SerialNumber }, Deck.Instance.GetSingleCaseSerialNumbers());
            Assert.Same(derived, Deck.Instance.GetSingleCase(derived.SerialNumber));

            // A binary deep copy of Deck is a separate object with the same families, cases and
            // derived lists.
            var copy = Deck.Instance.DeepCopyByBinary();
            Assert.NotSame(Deck.Instance, copy);
            Assert.Equal(2, copy.Count);
            Assert.Equal(Deck.Instance.GetSingleCaseSerialNumbers(), copy.GetSingleCaseSerialNumbers());
            Assert.Equal(new[] { derived.SerialNumber }, copy.GetCaseFamily(family.IdentifyNumber).DerivativeCaseSnList);
        }

        [Fact]
        public void ACaseStoredInTheDatabaseIsReadBackWithItsInput()
        {
            using var db = new DbFolder();
            var study = BaseCase();
            study.In.Desk.Label.Value = "west";
            // 12 in pressure unit 1 is 12e6 in SI, which is checked after the read-back.
            study.In.Desk.Pressure.SetInUnit(12, 1);
            // Every case gets the folder; the dump then writes the case and clears Modified on
            // both the case and its input.
            Deck.Instance.DataBaseInformationDistribute(db.Path);
            Assert.True(Deck.Instance.DumpSingleCaseInOrder(study.SerialNumber, Initiator.Database));
            Assert.False(study.Input.Modified);
            Assert.False(study.Modified);

            // Discarding every replacement and emptying both caches leaves nothing in memory, so
            // GetSingleCase has to rebuild the case from the folder.
            foreach (IReplacement stored in Deck.Instance.GetInnerReplacement()) stored.Discard();
            Knot.CleanUp();
            CachingSystem.CleanUp();

            var loaded = (Study)Deck.Instance.GetSingleCase(study.SerialNumber);
            Assert.NotSame(study, loaded);
            Assert.Equal(study.CaseFamilyIdentifyNumber, loaded.CaseFamilyIdentifyNumber);
            Assert.Equal("west", loaded.In.Desk.Label.Value);
            Assert.Equal(12e6, loaded.In.Desk.Pressure.GetSI());
            Assert.Equal(3, loaded.In.Desk.Layers.Value);
            // The read-back Well's Rate reaches the loaded Input as its root, and its full name
            // passes through DESK and ENTITY.
            Assert.Same(loaded.Input, loaded.In.Desk.Well.Rate.Root);
            Assert.Equal("ENTITY.DESK.ENTITY.RATE", loaded.In.Desk.Well.Rate.FullName);

            // The read-back tree is hooked into the knot cache, so derived cases work on it.
            var derived = Derived(loaded);
            derived.In.Desk.Layers.Value = 4;
            // The edit is recorded against the loaded base's Layers value of 3.
            Assert.Equal(new[] { "ENTITY.DESK.LAYERS:(Value)4→3" }, derived.DifferencesRecollect());
        }

        [Fact]
        public void CachedObjectsAreFoundBySerialNumberOutsideTheCalculationCategory()
        {
            var output = new Output();
            // Creating an Output registers it under its serial number, and Remove takes it out
            // again.
            Assert.Same(output, CachingSystem.GetObjectWithSerialNumber<OutputDataWarehouse>(output.SerialNumber, null));
            CachingSystem.Remove(output.SerialNumber);
            Assert.Null(CachingSystem.GetObjectWithSerialNumber<OutputDataWarehouse>(output.SerialNumber, null));

            // Under the Calculation category new objects are not cached, so the lookup returns
            // null.
            Software.Category = SoftwareCategory.Calculation;
            var uncached = new Output();
            Assert.Null(CachingSystem.GetObjectWithSerialNumber<OutputDataWarehouse>(uncached.SerialNumber, null));
        }
    }
}
