/*
 * Tests the Desk.Perm variable of an input hooked to its buffer. They cover its radio-like
 * sampling options, unit conversion of ranges and enum values, validation reasons, value switching
 * while sampling, and how changes are reported against a base case. Each test builds a fresh input
 * through Hooked, so no test relies on state left by another.
 */
using System.Collections.Generic;
using System.Linq;
using BRABEREN.KnotSystem;
using Xunit;

namespace BRABEREN.Tests
{
    public class VariableTests : RegistryTest
    {
        private static Variable Hooked()
        {
            var input = new Input();
            input.HookUp2Buffer();
            return input.Desk.Perm;
        }

        /// <summary>
        /// Gathers reasons from the variable's Root rather than the variable itself, so each
        /// expected string carries the full path prefix.
        /// </summary>
        private static List<string> Reasons(Variable v)
        {
            var reasons = new List<string>();
            v.Root.IncorrectReasons(ref reasons);
            return reasons;
        }

        [Fact]
        public void SamplingOptionsAreARadioGroup()
        {
            var v = Hooked();
            Assert.True(v.IsOpt1On);
            // Clearing option 2 leaves AutoGen sampling with a Specified range, and option 1 also
            // reads off afterwards.
            v.IsOpt2On = false;
            Assert.Equal((Variable.SamplingMethod.AutoGen, Variable.RangeMode.Specified), (v.Sampling, v.Range));
            Assert.False(v.IsOpt1On);
            // Turning option 3 on clears option 2 but keeps the range Specified.
            v.IsOpt3On = true;
            Assert.True(v.IsOpt3On);
            Assert.False(v.IsOpt2On);
            Assert.Equal(Variable.RangeMode.Specified, v.Range);
            v.IsOpt1On = true;
            Assert.True(v.IsOpt1On);
            Assert.False(v.IsOpt3On);
        }

        [Fact]
        public void RangesAndEnumValuesAreKeptInSIAndShownInTheCurrentUnit()
        {
            var v = Hooked();
            v.CurrentUnitId = 3; // mD
            v.RangeMin = 10;
            v.RangeMax = 100;
            v.EnumValues = new double[] { 10, 50 };
            Assert.Equal(10, v.RangeMin, 9);
            // Switching from unit 3 to unit 2 divides displayed values by 1000, so 100 is read
            // back as 0.1 and 10 and 50 as 0.01 and 0.05.
            v.CurrentUnitId = 2; // D
            Assert.Equal(0.1, v.RangeMax, 12);
            Assert.Equal(new[] { 0.01, 0.05 }, v.EnumValues.Select(x => System.Math.Round(x, 12)));
            Assert.Equal(2, v.EnumCount);
            // An empty array is kept as null with a count of zero.
            v.EnumValues = new double[0];
            Assert.Equal(0, v.EnumCount);
            Assert.Null(v.EnumValues);
            Assert.True(double.IsNaN(new Variable("X", BRABEREN.UnitSystem.MeasureEnum.LENGTH).RangeMin));
        }

        [Fact]
        public void ValidationReportsWhatAnActiveVariableLacks()
        {
            var v = Hooked();
            v.Sampling = Variable.SamplingMethod.Specified;
            // Specified sampling on its own adds no incomplication until the variable is activated
            // and validated.
            Assert.Equal(0, v.IncomplicationsCount);

            v.Activate();
            v.Validation();
            Assert.Equal(new[] { "ENTITY.DESK.PERM:EnumCount.Length→UD" }, Reasons(v));
            v.EnumValues = new double[] { 1e-13 };
            Assert.Empty(Reasons(v));

            v.IsOpt2On = true;
            // Option 2 requires both range bounds. Min above max is reported, while equal bounds
            // are accepted.
            Assert.Equal(new[] { "ENTITY.DESK.PERM:RangeMin→UD", "ENTITY.DESK.PERM:RangeMax→UD" }, Reasons(v));
            v.RangeMin = 5;
            v.RangeMax = 1;
            Assert.Equal(new[] { "ENTITY.DESK.PERM:RangeMin>RangeMax" }, Reasons(v));
            v.RangeMax = 5;
            Assert.Empty(Reasons(v));
            Assert.Equal(0, v.Root.IncomplicationsCount);

            v.RangeMax = 1;
            // A suppressed variable reports nothing, even while its bounds are inverted.
            v.IsSuppressed = true;
            Assert.Empty(Reasons(v));
            v.IsSuppressed = false;
            Assert.Equal(new[] { "ENTITY.DESK.PERM:RangeMin>RangeMax" }, Reasons(v));
        }

        [Fact]
        public void SwitchingAndSamplingRestoreTheValue()
        {
            var v = Hooked();
            v.EnumValues = new[] { 1e-12, 2e-12 };
            v.IsSampling = true;
            // Switch replaces the value with the indexed enum value, so index 1 gives 2e-12.
            v.Switch(1);
            Assert.Equal(2e-12, v.GetSI());
            v.Switch(0);
            Assert.Equal(1e-12, v.GetSI());
            // Switching while sampling does not count as a modification.
            Assert.Equal(0, v.Root.ModificationsCount);
            v.IsSampling = false;
            // Ending sampling restores the value held before sampling began.
            Assert.Equal(1e-13, v.GetSI());
            Assert.Throws<System.IndexOutOfRangeException>(() => v.Switch(2));
        }

        [Fact]
        public void DifferencesListEachChangedSetting()
        {
            var derived = Derived(BaseCase());
            var v = derived.In.Desk.Perm;
            v.IsSuppressed = true;
            v.IsOpt3On = true;
            v.IniType = Variable.DistributionType.Tri;
            v.Undulate = 30;
            v.RangeMax = 1;
            v.EnumValues = new double[] { 2 };
            // Six changed settings on one variable still count as a single modification.
            Assert.Equal(1, derived.Input.ModificationsCount);
            // Differences follow a fixed order of settings, not the order they were set in, so
            // RangeMax comes before Undulate.
            Assert.Equal(new[]
            {
                "ENTITY.DESK.PERM:(IsSuppressed)False→True",
                "ENTITY.DESK.PERM:(Sampling)AutoGen→Specified",
                "ENTITY.DESK.PERM:(IniType)Uniform→Tri",
                "ENTITY.DESK.PERM:(RangeMax)(UnitId=0)NaN→1",
                "ENTITY.DESK.PERM:(Undulate)20→30",
                "ENTITY.DESK.PERM:(EnumValues)(UnitId=0)→2",
            }, derived.DifferencesRecollect());

            v.IsSuppressed = false;
            v.IsOpt1On = true;
            v.IniType = Variable.DistributionType.Uniform;
            v.Undulate = 20;
            // Setting NaN and null back matches the base values, so the modification count returns
            // to zero.
            v.RangeMax = double.NaN;
            v.EnumValues = null;
            Assert.Equal(0, derived.Input.ModificationsCount);
        }
    }
}
