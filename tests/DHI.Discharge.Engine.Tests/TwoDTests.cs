/*
 * Tests the 2D part computed by the tools found through DHI_MIKE_2017 on grids and meshes from
 * Scenario.TwoD, alone and added to the 1D part. Each test builds its files in a Scenario folder,
 * runs the engine in process and reads the results back through Scenario.Output.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DHI.Discharge.Engine.Tests
{
    /// <summary>
    /// 2D discharge from a grid or a mesh, and its total with 1D: the tools in DHI_MIKE_2017 are
    /// started as the calculators start them.
    /// </summary>
    public class TwoDTests
    {
        [Fact]
        public void GridGivesEachLineItsDischargeAndALongLineIsSplitAndMerged()
        {
            using (Scenario run = new Scenario())
            {
                run.TwoD("grid.dfs2", 60, 11, s => 2);
                // L1 runs from y = 100 down to y = 0 at x = 200; L2 has ten points at x = 400 from
                // y = 0 to 90; L3 ends at x = 1100, past the grid's 100 cells of 10 m.
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0),
                    Scenario.Line(Enumerable.Range(0, 10).SelectMany(k => new[] { 400.0, 10 * k }).ToArray()),
                    Scenario.Line(950, 0, 1100, 0));
                run.Setup(oneD: "", twoD: "grid.dfs2");
                run.Run();
                // 2 m2/s across 100 m, walked against the flow; the long line crosses 90 m with it.
                Assert.Equal(new[] { "2D discharge" }, run.Output("L1").Items);
                Assert.Equal(Scenario.Steps(i => -200), run.Item("L1", "2D discharge"));
                // L2's pieces come back as one series of 2 × 90 = 180 a step.
                Assert.Equal(Scenario.Steps(i => 180), run.Item("L2", "2D discharge"));
                Assert.True(run.Logged("line results_L3 had a point out of the grid (11 cells on the right)"));
                Assert.False(File.Exists(run.At("results_L3.dfs0")));
            }
        }

        [Fact]
        public void GridCalculatorRunAgainMergesEachGroupOnce()
        {
            using (Scenario run = new Scenario())
            {
                run.TwoD("grid.dfs2", 60, 11, s => 2);
                // The line is built directly rather than read from a shapefile, and its Flow2D is
                // read afterwards.
                DischargeLine line = new DischargeLine(new FileInfo(run.At("results_L1.dfs0")), new ThinkGeo.MapSuite.Core.Feature(
                    Scenario.Line(Enumerable.Range(0, 10).SelectMany(k => new[] { 400.0, 10 * k }).ToArray()), null), "", TwoDType.dfs2);
                GridCalculator calculator = new GridCalculator(Scenario.T0.AddMinutes(2), Scenario.T0.AddMinutes(8), new FileInfo(run.At("grid.dfs2")));
                calculator.Run(new System.Collections.Generic.List<DischargeLine> { line });
                // The second Run on the same line must still give 180, not a sum over both runs.
                calculator.Run(new System.Collections.Generic.List<DischargeLine> { line });
                Assert.Equal(Scenario.Steps(i => 180), line.Flow2D.Timesteps.Values);
            }
        }

        [Fact]
        public void MeshGivesTheLineItsDownstreamDischarge()
        {
            using (Scenario run = new Scenario())
            {
                run.OneD();
                // 21 steps of 30 s cover minutes 0 to 10, so the period's minutes 2 to 8 are mesh
                // steps 4 to 16.
                run.TwoD("flow.dfsu", 30, 21, s => 1.5f, mesh: true);
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0));
                run.Setup(twoD: "flow.dfsu");
                run.Run();
                // The coarser 1D part is resampled from its saved series to the 30 s mesh step.
                Assert.Equal(Scenario.Steps(i => 150, 4, 16), run.Item("L1", "2D discharge"));
                // At mesh step i the time is i/2 minutes and the 1D part 10 + i/2, so the total is
                // 150 + 10 + 0.5 i.
                Assert.Equal(Scenario.Steps(i => 160 + 0.5f * i, 4, 16), run.Item("L1", "Total discharge"));
            }
        }

        [Fact]
        public void CoarserTwoDIsResampledToTheOneDStepAndAddedToIt()
        {
            using (Scenario run = new Scenario())
            {
                run.OneD();
                // A 120 s grid with P Flux 1 + 0.1 s at step s, coarser than the 60 s 1D result.
                run.TwoD("grid.dfs2", 120, 7, s => 1 + 0.1f * s);
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0));
                run.Setup(twoD: "grid.dfs2");
                run.Run();
                var output = run.Output("L1");
                Assert.Equal(new[] { "Total discharge", "1D discharge", "2D discharge" }, output.Items);
                // Downstream flow is positive in both parts: 100 m of 1 + 0.1 m2/s a 2D step.
                Assert.Equal(Scenario.Steps(i => 100 + 5 * i), output.Values[2], new Tolerance());
                Assert.Equal(Scenario.Steps(i => 10 + i), output.Values[1]);
                Assert.Equal(output.Values[1].Zip(output.Values[2], (a, b) => a + b), output.Values[0]);
            }
        }

        [Fact]
        public void MeshNotCoveringThePeriodLeavesOnlyTheOneDPart()
        {
            using (Scenario run = new Scenario())
            {
                run.OneD();
                // The mesh starts at minute 5, after the period's start at minute 2.
                run.TwoD("flow.dfsu", 60, 11, s => 1.5f, mesh: true, startMinutes: 5);
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0));
                run.Setup(twoD: "flow.dfsu");
                run.Run();
                Assert.True(run.Logged("Dfsu file starts after 'Output Start Date'."));
                Assert.Equal(new[] { "1D discharge" }, run.Output("L1").Items);
            }
        }

        [Fact]
        public void SetupThatTheToolCannotComputeIsLoggedAndTheRunGoesOn()
        {
            using (Scenario run = new Scenario())
            {
                run.TwoD("grid.dfs2", 60, 11, s => 2, new[] { "H", "U" });
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0), Scenario.Line(300, 100, 300, 0));
                run.Setup(oneD: "", twoD: "grid.dfs2");
                run.Run();
                Assert.True(run.Logged("ERROR: The dfs2 discharge line failed for results_L1"));
                Assert.True(run.Logged("ERROR: The dfs2 discharge line failed for results_L2"));
                Assert.True(run.Logged("MESSAGE timeseries aggragation finished."));
            }
        }

        [Fact]
        public void ToolsGetTheSetupPathWholeAndMayWriteMuchOutput()
        {
            using (Scenario run = new Scenario())
            {
                run.TwoD("grid.dfs2", 60, 11, s => 2);
                run.TwoD("flow.dfsu", 60, 11, s => 2, mesh: true);
                run.Shapes(Scenario.Wkt, Scenario.Line(200, 100, 200, 0));
                // Both variables are process-wide and restored in the finally block.
                string tools = Environment.GetEnvironmentVariable("DHI_MIKE_2017"), temp = Environment.GetEnvironmentVariable("TMPDIR");
                Directory.CreateDirectory(run.At("chatty tools"));
                foreach (string tool in new[] { "ToolboxShell.exe", "DataExtractionFM.exe" })
                {
                    File.WriteAllText(run.At("chatty tools/" + tool), "#!/bin/sh\nyes | head -c 300000\nyes | head -c 300000 >&2\nexec '" + Path.Combine(tools, tool) + "' \"$@\"\n");
                    File.SetUnixFileMode(run.At("chatty tools/" + tool), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                }
                Environment.SetEnvironmentVariable("DHI_MIKE_2017", run.At("chatty tools"));
                // The setup path then contains spaces, so it must reach the tool as one argument.
                Environment.SetEnvironmentVariable("TMPDIR", run.At("temp with spaces"));
                try
                {
                    foreach (string twoD in new[] { "grid.dfs2", "flow.dfsu" })
                    {
                        run.Setup(oneD: "", twoD: twoD);
                        // A 60 s limit turns a hang, such as one on a full pipe, into a failed
                        // assertion.
                        Assert.True(System.Threading.Tasks.Task.Run(run.Run).Wait(TimeSpan.FromSeconds(60)));
                        // The grid and the mesh must both give -200 for L1.
                        Assert.Equal(Scenario.Steps(i => -200), run.Item("L1", "2D discharge"));
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("DHI_MIKE_2017", tools);
                    Environment.SetEnvironmentVariable("TMPDIR", temp);
                }
            }
        }

        private class Tolerance : System.Collections.Generic.IEqualityComparer<float>
        {
            /// <summary>
            /// Equality within 1e-3 absorbs float error in the interpolated values; a hash of 0
            /// keeps close values from differing by hash.
            /// </summary>
            public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-3; }
            public int GetHashCode(float a) { return 0; }
        }
    }
}
