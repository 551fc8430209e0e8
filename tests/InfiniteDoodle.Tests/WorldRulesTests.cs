/*
 * Checks the mappings and worlds behind the endless zoom. It covers conversion between screen and
 * world points, moving a mapping into and out of a nested world, and detecting when float
 * precision can no longer place a pixel. It also checks depth-first world ids and a nested world
 * tree surviving a save and load.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //The mappings and worlds the endless zoom rests on
    [Collection("Game")]
    public class WorldRulesTests
    {
        public WorldRulesTests()
        {
            Start();
        }

        [Fact]
        public void MappingsConvertBetweenScreenAndWorldAndBetweenNestedWorlds()
        {
            Mapping view = new Mapping(new Vector2(100, -50), 4);
            Vector2 screen = Global.centreScreen + new Vector2(40, 20);
            // A screen offset of (40,20) from the centre, divided by the scale of 4, is (10,5),
            // added to the centre (100,-50) to give (110,-45).
            Assert.Equal(new Vector2(110, -45), view.ScreenToWorld(screen));
            Assert.Equal(screen, view.WorldToScreen(new Vector2(110, -45)));

            Mapping child = new Mapping(new Vector2(3, 7), 1000);
            Mapping inside = child.MoveInto(view);
            // In the child's units the view centre becomes ((100−3)×1000, (−50−7)×1000) =
            // (97000,−57000), and its scale becomes 4/1000.
            Assert.Equal(new Vector2(97000, -57000), inside.centre);
            Assert.Equal(0.004f, inside.scale, 5);
            Mapping back = child.MoveFrom(inside);
            Assert.Equal(view.centre.X, back.centre.X, 3);
            Assert.Equal(view.centre.Y, back.centre.Y, 3);
            Assert.Equal(view.scale, back.scale, 3);
            // The float overloads must also undo each other.
            Assert.Equal(12.5f, child.MoveFrom(child.MoveInto(12.5f)), 3);
        }

        [Fact]
        public void AMappingGoesWrongWhenFloatsCanNoLongerPlaceAPixel()
        {
            // The same scale passes or fails depending on the centre: at centre zero even 1e15
            // still passes.
            Assert.False(new Mapping(new Vector2(1000, 1000), 100).GoneWrong());
            Assert.True(new Mapping(new Vector2(1000, 1000), 1e6f).GoneWrong());
            Assert.False(new Mapping(Vector2.Zero, 1e15f).GoneWrong());
            Assert.True(new Mapping(Vector2.Zero, 1e17f).GoneWrong());
        }

        [Fact]
        public void WorldIdsFollowTheTreeAndANestedTreeSavesAndLoads()
        {
            World root = new World(null, Mapping.Start);
            World a = new World(root, new Mapping(new Vector2(1, 2), 100));
            World a1 = new World(a, new Mapping(new Vector2(3, 4), 200));
            World b = new World(root, new Mapping(new Vector2(5, 6), 300));
            root.AddChild(a);
            a.AddChild(a1);
            root.AddChild(b);
            // Ids follow the tree depth first: root 0, a 1, a's child a1 2, then b 3.
            root.AssignIds();
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { root.Id, a.Id, a1.Id, b.Id });

            MemoryStream stream = new MemoryStream();
            root.Save(new BinaryWriter(stream));
            stream.Position = 0;
            // Passing null as the second argument loads the tree as a root with no parent.
            World loaded = new World(new BinaryReader(stream), null);
            loaded.AssignIds();
            World loadeda1 = loaded.GetWorldFromId(2);
            Assert.Equal(a1.Pos.centre, loadeda1.Pos.centre);
            Assert.Equal(200, loadeda1.Pos.scale);
            Assert.Equal(a.Pos.centre, loadeda1.Parent.Pos.centre);
            Assert.Same(loaded, loadeda1.Parent.Parent);
            Assert.Equal(b.Pos.centre, loaded.GetWorldFromId(3).Pos.centre);
            // Only four worlds exist, so id 4 finds none and returns null.
            Assert.Null(loaded.GetWorldFromId(4));
        }
    }
}
