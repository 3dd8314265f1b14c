/*
 * Checks that ToolInputPfsFile.Load reads a setup from Scenario.Setup with names resolved against
 * the setup's folder, and how the output name and the 2D type are derived when absent or changed
 * afterwards.
 */
using System.IO;
using Xunit;

namespace DHI.Discharge.Engine.Tests
{
    /// <summary>
    /// Reading the input setup file.
    /// </summary>
    public class InputTests
    {
        [Fact]
        public void SetupFileIsReadWithNamesFromItsFolder()
        {
            using (Scenario run = new Scenario())
            {
                ToolInputPfsFile input = new ToolInputPfsFile();
                // Only the 2D name is given; the 1D file, lines.shp, attribute Name and the period
                // from minute 2 to minute 8 are Scenario.Setup's defaults.
                input.Load(run.Setup(twoD: "grid.dfs2"));
                Assert.Equal(run.At("river.res11"), input.OneDFileName.FullName);
                Assert.True(input.OneDInclude);
                Assert.Equal(TwoDType.dfs2, input.TwoDFileType);
                Assert.Equal(run.At("lines.shp"), input.CSFileName.FullName);
                Assert.Equal("Name", input.AttributeName);
                Assert.Equal(Scenario.T0.AddMinutes(2), input.StartTime);
                Assert.Equal(Scenario.T0.AddMinutes(8), input.EndTime);
                Assert.Equal(run.At("results_L1.dfs0"), input.NewOutputDfs0("L1").FullName);
            }
        }

        [Fact]
        public void OutputNameDefaultsToTheSetupFileAndTwoDTypeFollowsTheExtension()
        {
            using (Scenario run = new Scenario())
            {
                // With no Output section the output base is the setup's own name, and the
                // upper-case .DFSU still gives dfsu.
                File.WriteAllLines(run.At("bare.pfs"), new[] { "[CYNORIA_Discharge]", "   [TwoD_Results]", "      TwoD_File_Name = |mesh.DFSU|", "      TwoD_Include = true", "   EndSect", "EndSect" });
                ToolInputPfsFile input = new ToolInputPfsFile();
                input.Load(run.At("bare.pfs"));
                Assert.Equal(run.At("bare_L1.dfs0"), input.NewOutputDfs0("L1").FullName);
                Assert.Equal(TwoDType.dfsu, input.TwoDFileType);
                // The type follows later changes: an unknown extension gives error, and
                // TwoDInclude off gives none whatever the name.
                input.TwoDFileName = new FileInfo(run.At("flow.txt"));
                Assert.Equal(TwoDType.error, input.TwoDFileType);
                input.TwoDInclude = false;
                Assert.Equal(TwoDType.none, input.TwoDFileType);
            }
        }
    }
}
