using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;
using static InfiniteDoodle.Tests.TheGame;

namespace InfiniteDoodle.Tests
{
    //Rules the drawing jobs rest on
    [Collection("Game")]
    public class RulesTests
    {
        public RulesTests()
        {
            Start();
        }

        [Fact]
        public void TriangulifyMeshesConvexAndConcaveOutlinesAndRefusesCrossingOnes()
        {
            List<short> indices;
            Assert.True(Triangulify.Process(new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) }, out indices));
            Assert.Equal(6, indices.Count);
            //An arrow head: the notch at (5,4) must not be covered
            List<Vector2> arrow = new List<Vector2> { new Vector2(0, 0), new Vector2(5, 10), new Vector2(10, 0), new Vector2(5, 4) };
            Assert.True(Triangulify.Process(arrow, out indices));
            Assert.Equal(6, indices.Count);
            for (int i = 0; i < indices.Count; i += 3)
                Assert.False(Global.InTriangle(new Vector3(arrow[indices[i]], 0), new Vector3(arrow[indices[i + 1]], 0), new Vector3(arrow[indices[i + 2]], 0), new Vector3(5, 2, 0)));
            //A bow tie crosses itself
            Assert.False(Triangulify.Process(new List<Vector2> { new Vector2(0, 0), new Vector2(10, 10), new Vector2(10, 0), new Vector2(0, 10) }, out indices));
            Assert.False(Triangulify.Process(new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0) }, out indices));
        }

        [Fact]
        public void PointInShapeHitsInsideFilledShapesAndNearThinLines()
        {
            Run(() =>
            {
                World world = new World(null, Mapping.Start);
                world.SetView(Mapping.Start);
                Shape rect = new RectangleFill(world, new Vector2(0, 0), Color.Red);
                rect.Add(new Vector2(100, 50), 0);
                rect.Finish();
                Vector2 origin = Global.centreScreen;
                Assert.True(rect.PointInShape(origin + new Vector2(60, 10), 4));
                Assert.False(rect.PointInShape(origin + new Vector2(150, 25), 4));

                Shape line = new Line(world, new Vector2(0, 0), Color.Red, 0);
                line.Add(new Vector2(100, 0), 0);
                line.Finish();
                Assert.True(line.PointInShape(origin + new Vector2(50, 3), 4));
                Assert.False(line.PointInShape(origin + new Vector2(50, 8), 4));
                //Shapes smaller than the minimum size are not hit
                Assert.False(line.PointInShape(origin + new Vector2(50, 0), 200));
            });
        }
    }
}
