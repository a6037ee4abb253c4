/*
 * Tests how a Section keeps its entities as linked nodes reached through Begin, Next and End.
 * Adding or removing an entity sets its parent and records modifications at the hooked-up input.
 * IntegrityCheck and Implement walk the entities in order, and Implement stops at the first one
 * that fails. The last test covers which children and options are interactable, and how blocking
 * or invalidating spreads through LogicCheck.
 */
using System.Linq;
using BRABEREN.KnotSystem;
using Xunit;

namespace BRABEREN.Tests
{
    public class SectionTests : RegistryTest
    {
        private static Well Sealed()
        {
            var well = new Well();
            well.Modified = false;
            return well;
        }

        [Fact]
        public void EntitiesAreAddedAtTheEndOrAfterANodeAndTheLastStays()
        {
            var input = new Input();
            input.HookUp2Buffer();
            var desk = input.Desk;
            var first = desk.Well;
            var last = Sealed();
            var middle = Sealed();
            desk.AddEntity(last);
            // Passing a node inserts after it, so middle lands between the first well and last,
            // which was added at the end.
            desk.AddEntity(middle, desk.Begin());
            Assert.Equal(new[] { first, middle, last }, EntitiesOf(desk));
            Assert.Same(desk, middle.Parent);
            Assert.Equal(2, input.ModificationsCount);

            // Removing the second node clears middle's parent. The count stays at 2, and the desk
            // stays in the modification list.
            desk.RemoveEntity(desk.Begin().Next);
            Assert.Equal(new[] { first, last }, EntitiesOf(desk));
            Assert.Null(middle.Parent);
            Assert.Equal(2, input.ModificationsCount);
            Assert.Contains(desk, input.GetModiList());

            // The second removal at End and the removal of null leave the first well: the section
            // keeps its last remaining entity.
            desk.RemoveEntity(desk.End());
            desk.RemoveEntity(desk.End());
            Assert.Equal(new[] { first }, EntitiesOf(desk));
            desk.RemoveEntity(null);
            Assert.Equal(1, desk.EntitySize());
        }

        private static Entity[] EntitiesOf(Section section)
        {
            var list = new System.Collections.Generic.List<Entity>();
            // Walks from Begin along Next until it reaches a null node.
            for (var node = section.Begin(); node != null; node = node.Next) list.Add(node.Value);
            return list.ToArray();
        }

        [Fact]
        public void IntegrityAndImplementGoOverTheEntities()
        {
            var input = new Input();
            input.HookUp2Buffer();
            var desk = input.Desk;
            var second = Sealed();
            desk.AddEntity(second);
            var output = new Output();
            Assert.True(input.IntegrityCheck());
            Assert.True(input.Implement(output));
            // Implement writes one entry per entity, so two wells give two entries.
            Assert.Equal(new[] { 1e-13, 1e-13 }, output.Implemented);

            // An incomplete first well fails both the desk and the input. Implement stops at that
            // first entity and leaves a single entry.
            desk.Well.Complete = false;
            Assert.False(desk.IntegrityCheck());
            Assert.False(input.IntegrityCheck());
            var stopped = new Output();
            Assert.False(desk.Implement(stopped));
            Assert.Single(stopped.Implemented);
        }

        [Fact]
        public void InteractableChildrenAndOptionsUnderANonRationalSection()
        {
            var input = new Input();
            var board = input.Board;
            var clue = board.Clue;
            // Only the visible clue is interactable on the board; hiding it empties the list.
            Assert.Equal(new[] { clue }, board.InteractableClue);
            Assert.Empty(board.InteractableDesk);
            // Interactable options come in serial-number order.
            Assert.Equal(new Option[] { clue.First, clue.Second }.OrderBy(o => o.SerialNumber), clue.InteractableOption);
            clue.Hidden = true;
            Assert.Empty(board.InteractableClue);

            Assert.True(clue.First.IsAct);
            // Blocking the clue makes its options inactive after LogicCheck. An invalid option is
            // non-rational and inactive, while its clue stays rational.
            clue.Blocked = true;
            input.LogicCheck();
            Assert.False(clue.First.IsAct);
            clue.Blocked = false;
            clue.First.Valid = false;
            input.LogicCheck();
            Assert.True(clue.Rational);
            Assert.False(clue.First.Rational);
            Assert.False(clue.First.IsAct);
            Assert.Equal(KnotObjType.OPTION, clue.First.Category);
            Assert.Equal(KnotObjType.PANEL, board.Category);
        }
    }
}
