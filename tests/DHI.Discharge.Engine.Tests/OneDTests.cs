/*
 * Tests the 1D part on the two reaches of Scenario.OneD with no 2D file in the setup, so each
 * output has only the 1D item.
 */
using System.IO;
using Xunit;

namespace DHI.Discharge.Engine.Tests
{
    /// <summary>
    /// 1D discharge, and its output with a 1D result alone.
    /// </summary>
    public class OneDTests
    {
        [Fact]
        public void EachCrossingLineGetsTheDischargeAtTheNearestQPointOverThePeriod()
        {
            using (Scenario run = new Scenario())
            {
                run.OneD();
                // L1 at x = 200 is nearest River A's Q point at chainage 250 (10 + i); L2 at x =
                // 300 crosses River B, which runs to -x, so chainage 750 lies at x = 250 and gives
                // 40 + i; L3 along y = 300 crosses neither reach.
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0), Scenario.Line(300, 200, 300, 100), Scenario.Line(100, 300, 900, 300));
                run.Setup();
                run.Run();
                Assert.Equal(new[] { "1D discharge" }, run.Output("L1").Items);
                // Steps defaults to 2 through 8, the setup's period in minutes and thus the 1D
                // step indexes.
                Assert.Equal(Scenario.Steps(i => 10 + i), run.Item("L1", "1D discharge"));
                Assert.Equal(Scenario.Steps(i => 40 + i), run.Item("L2", "1D discharge"));
                Assert.True(run.Logged("The line results_L3 does not cross any 1D branch"));
                Assert.False(File.Exists(run.At("results_L3.dfs0")));
                Assert.False(Directory.Exists(Calculator.TEMPFOLDER));
            }
        }

        [Fact]
        public void LineCrossingAReachTwiceOrReachesInTwoDirectionsLosesItsOneDPart()
        {
            using (Scenario run = new Scenario())
            {
                run.OneD();
                // L1 goes down x = 100, along y = 0 and up x = 150, crossing River A twice; L2 at
                // x = 600 crosses both reaches, which run in opposite directions.
                run.Shapes(Scenario.Wkt, Scenario.Line(100, 100, 100, 0, 150, 0, 150, 100), Scenario.Line(600, 200, 600, 0));
                run.Setup();
                run.Run();
                Assert.True(run.Logged("Line results_L1 crosses the branch River A at 2 locations"));
                Assert.Empty(Directory.GetFiles(run.Folder, "results_*"));
            }
        }

        [Fact]
        public void MissingOneDResultIsLogged()
        {
            using (Scenario run = new Scenario())
            {
                // OneD is not called, so the river.res11 named by the setup does not exist.
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0));
                run.Setup();
                run.Run();
                Assert.True(run.Logged("ERROR: result file " + run.At("river.res11") + " could not be loaded"));
                Assert.Empty(Directory.GetFiles(run.Folder, "results_*"));
            }
        }
    }
}
