/*
 * Exercises the knot tree that a fresh Input builds: parent and child links, the root, dotted full
 * names, and which knots count as original. Once HookUp2Buffer has run, the variable,
 * incomplication and modification lists of a knot feed every ancestor, and detaching a subtree
 * takes those entries away while the subtree keeps its own. Disabled or non-rational parts drop
 * out of the counts, although GetVariList still holds them. The last test checks that the comparer
 * orders knots by type id first and serial number second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRABEREN.KnotSystem;
using BRABEREN.UnitSystem;
using Xunit;

namespace BRABEREN.Tests
{
    public class KnotTests : RegistryTest
    {
        [Fact]
        public void ATreeKnowsItsParentsChildrenNamesAndRoot()
        {
            var input = new Input();
            // A fresh Input builds its own tree, so each child already points back to it and is
            // listed among its children.
            Assert.Same(input, input.Desk.Parent);
            Assert.Contains(input.Desk, input.Children);
            Assert.Contains(input.Board, input.InteractablePanel);
            Assert.Same(input, input.Desk.Well.Rate.Root);
            Assert.Equal("ENTITY.DESK.ENTITY.RATE", input.Desk.Well.Rate.FullName);
            Assert.Equal("ENTITY.BOARD.CLUE.FIRST", input.Board.Clue.First.FullName);
            // Knots made as parts of the tree are not original, but a standalone ParameterDouble
            // built here is.
            Assert.False(input.Desk.IsOriginal);
            Assert.False(input.Desk.Pressure.IsOriginal);
            Assert.True(new ParameterDouble("X", MeasureEnum.LENGTH).IsOriginal);
        }

        [Fact]
        public void ListsRiseToEveryAncestorAndLeaveWithADetachedSubtree()
        {
            var input = new Input();
            // The tree is hooked up before anything is activated, so the activations below are
            // counted at every level.
            input.HookUp2Buffer();
            var desk = input.Desk;
            desk.Perm.Activate();
            // One active variable counts once at the desk and once again at the root.
            Assert.Equal(1, input.VariablesCount);
            Assert.Equal(1, desk.VariablesCount);
            Assert.Contains(desk.Perm, input.GetVariList());

            // Setting the sampling to Specified makes the variable incomplete, and
            // IncorrectReasons reports the reason under its full name.
            desk.Perm.Sampling = Variable.SamplingMethod.Specified;
            Assert.Equal(1, input.IncomplicationsCount);
            var reasons = new List<string>();
            input.IncorrectReasons(ref reasons);
            Assert.Equal(new[] { "ENTITY.DESK.PERM:EnumCount.Length→UD" }, reasons);

            // The well is sealed before it is added, so the one modification comes from the desk
            // that took it in.
            var added = new Well();
            added.Modified = false;
            desk.AddEntity(added);
            Assert.Equal(1, input.ModificationsCount);
            Assert.True(desk.Modified);

            // A null parent detaches the desk: the root's three counts fall to 0, while the desk
            // keeps its own variable count of 1.
            desk.Parent = null;
            Assert.Equal(0, input.VariablesCount);
            Assert.Equal(0, input.IncomplicationsCount);
            Assert.Equal(0, input.ModificationsCount);
            Assert.Equal(1, desk.VariablesCount);
            Assert.DoesNotContain(desk, input.Children);

            // Reattaching brings the variable back. Inactivating it leaves one incomplication,
            // which Validation clears.
            desk.Parent = input;
            Assert.Equal(1, input.VariablesCount);
            desk.Perm.Inactivate();
            Assert.Equal(0, input.VariablesCount);
            Assert.Equal(1, input.IncomplicationsCount);
            input.Validation();
            Assert.Equal(0, input.IncomplicationsCount);

            // The second ClearVaris, after a fresh Activate, removes the variable from both the
            // root's count and the variable's own count.
            input.ClearVaris();
            desk.Perm.Activate();
            input.ClearVaris();
            Assert.Equal(0, input.VariablesCount);
            Assert.Equal(0, desk.Perm.VariablesCount);
        }

        [Fact]
        public void DisabledEntitiesAndNonRationalSectionsDoNotCount()
        {
            var input = new Input();
            var desk = input.Desk;
            // Attached seals each variable before giving it a parent, so attaching adds no
            // modification.
            var clueVariable = Attached(new Variable("V", MeasureEnum.PUREFLOAT), input.Board.Clue);
            var wellVariable = Attached(new Variable("R", MeasureEnum.PUREFLOAT), desk.Well);
            input.HookUp2Buffer();
            desk.Perm.Activate();
            clueVariable.Activate();
            wellVariable.Activate();
            Assert.Equal(3, input.VariablesCount);

            // Blocking takes effect only after LogicCheck marks the clue non-rational.
            // VariablesCount then falls from 3 to 2, yet GetVariList still returns all 3.
            input.Board.Clue.Blocked = true;
            input.LogicCheck();
            Assert.False(input.Board.Clue.Rational);
            Assert.Equal(2, input.VariablesCount);
            Assert.Equal(3, input.GetVariList().Count);

            // Disabling the well removes its variable at once, with no LogicCheck, leaving 1.
            // Unblocking the clue and checking again brings the count back to 2.
            desk.Well.Enable = false;
            Assert.Equal(1, input.VariablesCount);
            input.Board.Clue.Blocked = false;
            input.LogicCheck();
            Assert.Equal(2, input.VariablesCount);
        }

        /// <summary>A new knot, sealed and attached as a caller does before the cache is hooked up.</summary>
        private static T Attached<T>(T knot, Knot parent) where T : Knot
        {
            // Modified is cleared before Parent is set, so the knot carries no modification into
            // the tree.
            knot.Modified = false;
            knot.Parent = parent;
            return knot;
        }

        [Fact]
        public void TheComparerOrdersByTypeThenSerialNumber()
        {
            var comparer = new KnotComparerExtension();
            var input = new Input();
            // Sorting by serial number picks the older and newer of the two knots without assuming
            // their creation order.
            var pair = new Knot[] { input.Desk.Pressure, input.Desk.Perm }.OrderBy(k => k.SerialNumber).ToArray();
            var older = pair[0];
            var newer = pair[1];
            // Compare returns exactly -1, 1 or 0 here, not just a sign.
            Assert.Equal(-1, comparer.Compare(older, newer));
            Assert.Equal(1, comparer.Compare(newer, older));
            Assert.Equal(0, comparer.Compare(older, older));
            // Typed has its own fresh type id, and it sorts after newer on type alone. Only the
            // sign is checked in this case.
            var typed = new Typed();
            Assert.True(comparer.Compare(typed, newer) > 0);
            Assert.True(comparer.Compare(newer, typed) < 0);
        }

        [Serializable]
        private class Typed : Choice
        {
            /// <summary>
            /// One id is drawn per class and shared by every Typed instance; TypeId returns it.
            /// </summary>
            private static readonly int typeId = GetNewTypeId();

            public Typed() : base("T", true) { }

            public override int TypeId => typeId;
        }
    }
}
