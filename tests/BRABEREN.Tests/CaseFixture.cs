/*
 * Defines the minimal case model that the tests run against. A Study case owns an Input warehouse,
 * which holds a Desk section (parameters, variables and one Well entity) and a Board panel with a
 * Clue section of two Choice options, and an Output warehouse that collects what the wells
 * implement. Input links its subtree's parents in KnotTreeConnect and unlinks them in reverse
 * order in KnotTreeDisconnect. RegistryTest empties the static registries around every test, and
 * its helpers register cases in Deck, hooking the base input into the cache so that derived cases
 * can track their edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BRABEREN.Core;
using BRABEREN.KnotSystem;
using BRABEREN.Management;
using BRABEREN.SimResultData;
using BRABEREN.UnitSystem;
using Xunit;

// The registries and the measures' default units are static: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRABEREN.Tests
{
    // The smallest caller-side classes: a caller of the library hands in its case, warehouses,
    // panels, sections, options and entities like these.

    /// <summary>A well with a rate; it writes the permeability of its desk into the output.</summary>
    [Serializable]
    public class Well : Entity
    {
        /// <summary>
        /// Tests clear this flag to make both IntegrityCheck and Implement report failure.
        /// </summary>
        public bool Complete = true;
        /// <summary>
        /// The parent is set in the constructor, because a field initializer cannot refer to this.
        /// </summary>
        public readonly ParameterDouble Rate = new ParameterDouble("RATE", MeasureEnum.FLOWRATE_SURF_LIQUID);

        public Well()
        {
            Rate.Parent = this;
        }

        public override bool IntegrityCheck() => Complete;

        /// <summary>
        /// Appends the SI permeability of the owning Desk to the output's Implemented list. The
        /// casts throw InvalidCastException unless the parent is a Desk and the output is an
        /// Output.
        /// </summary>
        public override bool Implement(OutputDataWarehouse output)
        {
            ((Output)output).Implemented.Add(((Desk)Parent).Perm.GetSI());
            return Complete;
        }

        public override int OptionId => 1;

        /// <summary>
        /// Always returns true and adds nothing to differences, so a Well never reports differences
        /// of its own.
        /// </summary>
        protected override bool Equal(Knot another, ref List<string> differences) => true;
    }

    [Serializable]
    public class Desk : Section
    {
        public readonly ParameterDouble Pressure = new ParameterDouble("PRES", MeasureEnum.PRESSURE);
        /// <summary>
        /// Layers starts at 3, the value that tests expect back after edits are rejected.
        /// </summary>
        public readonly Parameter<int> Layers = new Parameter<int>("LAYERS", 3, true);
        public readonly Parameter<bool> Open = new Parameter<bool>("OPEN", true);
        public readonly ParameterString Label = new ParameterString("LABEL");
        /// <summary>
        /// Two columns, depth and pressure, each paired in the same order with the converter of its
        /// measure.
        /// </summary>
        public readonly ParameterDataTable Table = new ParameterDataTable(new[] { "DEPTH", "PRES" },
            new[] { Measure.Convert(MeasureEnum.LENGTH), Measure.Convert(MeasureEnum.PRESSURE) });
        public readonly Variable Perm = new Variable("PERM", MeasureEnum.PERMEABILITY);
        public readonly Variable Skin = new Variable("SKIN", MeasureEnum.PUREFLOAT);

        public Desk()
        {
            Name = "DESK";
            Label.Value = "north";
            // Perm defaults to 1e-13 in SI, the value that comes back after enumerated subcases
            // finish.
            Perm.SetSI(1e-13);
            Skin.SetSI(0);
            // Every knot field needs the Desk as its parent before the tree can name and track it,
            // and field initializers cannot set that.
            foreach (var knot in new Knot[] { Pressure, Layers, Open, Label, Table, Perm, Skin }) knot.Parent = this;
            AddEntity(new Well());
            // A caller seals its sections: the whole subtree takes serial numbers of its own.
            Modified = false;
        }

        /// <summary>
        /// Returns the first entity in the Desk's list, which the constructor made a Well; the cast
        /// throws if a different entity type comes first.
        /// </summary>
        public Well Well => (Well)Begin().Value;

        public override KnotObjType Category => KnotObjType.DESK;
        public override void LogicCheck() { }
        public override string InspirationConstruct() => "";
        public override void SetOptionState(int id, bool state, LinkedListNode<Entity> location = null) { }
    }

    [Serializable]
    public class Choice : Option
    {
        /// <summary>
        /// Tests clear this flag to make this option's logic check fail.
        /// </summary>
        public bool Valid = true;

        public Choice(string name, bool isAct)
        {
            Name = name;
            IsAct = isAct;
        }

        public override void LogicCheck() => Rational = Valid;
    }

    /// <summary>A clue is rational unless it is blocked.</summary>
    [Serializable]
    public class Clue : Section
    {
        /// <summary>
        /// Only the first choice starts active.
        /// </summary>
        public readonly Choice First = new Choice("FIRST", true);
        public readonly Choice Second = new Choice("SECOND", false);
        public bool Hidden;
        public bool Blocked;

        public Clue()
        {
            Name = "CLUE";
            First.Parent = this;
            Second.Parent = this;
            Modified = false;
        }

        /// <summary>
        /// A hidden clue cannot be interacted with.
        /// </summary>
        public override bool Interactable => !Hidden;
        public override KnotObjType Category => KnotObjType.CLUE;

        /// <summary>
        /// Both choices are checked, but the clue's own Rational depends only on Blocked, never on
        /// their results.
        /// </summary>
        public override void LogicCheck()
        {
            First.LogicCheck();
            Second.LogicCheck();
            Rational = !Blocked;
        }

        public override string InspirationConstruct() => "";

        public override void SetOptionState(int id, bool state, LinkedListNode<Entity> location = null) { }
    }

    [Serializable]
    public class Board : Panel
    {
        /// <summary>
        /// The Clue's parent is set by Input.KnotTreeConnect, not here.
        /// </summary>
        public readonly Clue Clue = new Clue();

        public Board()
        {
            Name = "BOARD";
        }
    }

    [Serializable]
    public class Input : InputDataWarehouse
    {
        public readonly Desk Desk = new Desk();
        public readonly Board Board = new Board();
        /// <summary>
        /// Observed measurements keyed by variable name; a name that is not present throws
        /// KeyNotFoundException from the lookup below.
        /// </summary>
        public readonly Dictionary<string, Measurement> Observed = new Dictionary<string, Measurement>();

        /// <summary>
        /// Registers this input in the knot cache; BaseCase calls it so that derived cases can find
        /// and track their base.
        /// </summary>
        public override void HookUp2Buffer() => AddCache(this);
        /// <summary>
        /// Whatever is stored here is returned as DbInfo; one test sets it to a folder path so that
        /// rejected edits are read from the store.
        /// </summary>
        public object Db;

        public override object DbInfo => Db;
        public override List<object> GetInnerReplacement(Initiator purpose = Initiator.INNEROP) => new List<object>();

        /// <summary>
        /// Unlike Desk, the Clue hangs under the Board rather than directly under the input, so its
        /// path runs through the panel.
        /// </summary>
        protected override void KnotTreeConnect()
        {
            Desk.Parent = this;
            Board.Parent = this;
            Board.Clue.Parent = Board;
        }

        /// <summary>
        /// Undoes KnotTreeConnect in reverse order, innermost link first.
        /// </summary>
        protected override void KnotTreeDisconnect()
        {
            Board.Clue.Parent = null;
            Board.Parent = null;
            Desk.Parent = null;
        }

        public override Measurement Locate2ObservedStatisticsQuantityMeasurement(string variableStr) => Observed[variableStr];
    }

    /// <summary>Records what the input implements into it, and answers from its simulation result.</summary>
    [Serializable]
    public class Output : OutputDataWarehouse
    {
        /// <summary>
        /// Filled by Well.Implement with one SI permeability per implemented well, which lets tests
        /// compare what each subcase ran with.
        /// </summary>
        public readonly List<double> Implemented = new List<double>();
        /// <summary>
        /// While this is null, GetInnerReplacement reports nothing and the two Locate methods throw
        /// NullReferenceException.
        /// </summary>
        public Replacement<SimResult<Quantity>> Result;

        public override bool Modified { get; set; } = true;

        public override List<object> GetInnerReplacement(Initiator purpose = Initiator.Database) =>
            Result == null ? new List<object>() : new List<object> { Result };

        /// <summary>
        /// Looks the name up in the result and casts it to StatisticsQuantity; any other kind of
        /// quantity throws InvalidCastException.
        /// </summary>
        public override Measurement Locate2StatisticsQuantityMeasurement(string variableStr) =>
            ((StatisticsQuantity)Result.Value.GetQuantity(variableStr)).GetCore4ArithmeticOperations();

        /// <summary>
        /// Takes the item at index from a grid-based quantity, with the same cast rule as above.
        /// </summary>
        public override Measurement Locate2GridBasedQuantityMeasurement(string variableStr, int index) =>
            ((GridBasedQuantity)Result.Value.GetQuantity(variableStr)).Get(index).GetCore4ArithmeticOperations();
    }

    [Serializable]
    public class Study : NumericalSimulationCase
    {
        /// <summary>
        /// A typed view of Input, so tests can reach Desk and Board directly.
        /// </summary>
        public Input In => (Input)Input;

        protected override InputDataWarehouse CreatInputDataStructure() => new Input();

        protected override OutputDataWarehouse CreatOutputDataStructure(int subCaseId) => new Output();

        /// <summary>
        /// Writes the label, Perm in SI and the count of implemented values, separated by spaces
        /// (for example "north 1E-12 1"), and always returns true.
        /// </summary>
        protected override bool Dump2ExternalScript(InputDataWarehouse input, OutputDataWarehouse output, string path)
        {
            var desk = ((Input)input).Desk;
            File.WriteAllText(path, $"{desk.Label.Value} {desk.Perm.GetSI()} {((Output)output).Implemented.Count}");
            return true;
        }
    }

    /// <summary>Empties the static registries before and after each test that uses them.</summary>
    public abstract class RegistryTest : IDisposable
    {
        /// <summary>
        /// Clears the registries before the test too, in case an earlier test left state behind.
        /// </summary>
        protected RegistryTest()
        {
            Dispose();
        }

        public void Dispose()
        {
            Deck.Instance = null;
            Knot.CleanUp();
            CachingSystem.CleanUp();
            // One test switches to Calculation, under which new objects are not cached; this puts
            // the category back to Local.
            Software.Category = SoftwareCategory.Local;
            SharedVirtualQuantityManager.Instance = null;
        }

        /// <summary>A base case registered in Deck, its input hooked into the knot cache.</summary>
        protected static Study BaseCase()
        {
            var study = new Study();
            Deck.Instance.InsertBaseCase(study);
            // Hooking the input into the cache is what lets derived cases record their edits
            // against it.
            study.Input.HookUp2Buffer();
            return study;
        }

        protected static Study Derived(Study baseCase)
        {
            var derived = (Study)baseCase.Derive(CaseType.DerivativeCase);
            // Uses the base's family number, which puts the derived case in the same family in
            // Deck.
            Deck.Instance.InsertDerivativeCase(baseCase.CaseFamilyIdentifyNumber, derived);
            return derived;
        }
    }
}
