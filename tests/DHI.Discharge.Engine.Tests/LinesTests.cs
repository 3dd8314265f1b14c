/*
 * Tests how the engine loads the cross-section shapefile: one output per line feature, a skipped
 * multi-part line, and the errors that stop a run.
 */
using System.IO;
using NetTopologySuite.Geometries;
using Xunit;

namespace DHI.Discharge.Engine.Tests
{
    /// <summary>
    /// Loading the cross-section lines.
    /// </summary>
    public class LinesTests
    {
        [Fact]
        public void EachLineGetsItsOwnOutputAndAMultiPartLineIsDiscarded()
        {
            using (Scenario run = new Scenario())
            {
                run.OneD();
                // P Flux of 2 at every step gives each line a 2D part too, so the outputs carry
                // three items.
                run.TwoD("grid.dfs2", 60, 11, s => 2);
                // A null projection writes no .prj, which is logged but does not stop the run; the
                // MultiLineString is the third feature, L3.
                run.Shapes(null, Scenario.Line(200, 100, 200, 0), Scenario.Line(300, 200, 300, 100),
                    new MultiLineString(new[] { Scenario.Line(700, 100, 700, 0), Scenario.Line(800, 100, 800, 0) }));
                run.Setup(twoD: "grid.dfs2");
                run.Run();
                Assert.True(run.Logged("The feature class projection is not defined"));
                Assert.Equal(new[] { "Total discharge", "1D discharge", "2D discharge" }, run.Output("L1").Items);
                Assert.Equal(new[] { "Total discharge", "1D discharge", "2D discharge" }, run.Output("L2").Items);
                Assert.True(run.Logged("The cross section results_L3.dfs0, which is a multiline feature, is not supported"));
                Assert.False(File.Exists(run.At("results_L3.dfs0")));
            }
        }

        [Fact]
        public void MissingAttributeOrShapesOtherThanLinesStopTheRun()
        {
            using (Scenario run = new Scenario())
            {
                run.OneD();
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0));
                // Id is asked for, but Scenario.Shapes writes only the Name attribute.
                run.Setup(attribute: "Id");
                run.Run();
                Assert.True(run.Logged("The feature class does not have any attribute called 'Id'"));
                Assert.True(run.Logged("Discharge computation did not process"));

                // The shapefile is rewritten with a point and the setup with the default
                // attribute, so this run reaches the geometry check.
                run.Shapes(Scenario.Wkt, new Point(200, 100));
                run.Setup();
                run.Run();
                Assert.True(run.Logged("The cross section shapefile must contains lines."));
                // Neither failed run left a results file.
                Assert.Empty(Directory.GetFiles(run.Folder, "results_*"));
            }
        }
    }
}
