/*
 * Starts the built engine assembly in a child dotnet process and checks its exit code, its
 * standard output and the log beside the setup.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DHI.Discharge.Engine.Tests
{
    /// <summary>
    /// The engine started as a user starts it.
    /// </summary>
    public class ProgramTests
    {
        private static (int Code, string Output) Start(string folder, params string[] args)
        {
            // The scenario folder as working directory makes a relative name such as missing.pfs
            // resolve inside it.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(DischargeComputation).Assembly.Location);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            {
                // Reading the output to its end before WaitForExit keeps a full pipe from blocking
                // the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        [Fact]
        public void WrongCallPrintsTheUsageAndMakesNoLog()
        {
            using (Scenario run = new Scenario())
            {
                File.WriteAllText(run.At("a.pfs"), string.Empty);
                // No argument, two arguments and a missing file each give the usage text and exit
                // code 0.
                foreach (string[] args in new[] { new string[0], new[] { "a.pfs", "a.pfs" }, new[] { "missing.pfs" } })
                {
                    var result = Start(run.Folder, args);
                    Assert.Equal(0, result.Code);
                    Assert.Contains("need to specify one input pfs file", result.Output);
                }
                // Only a.pfs is left, so no log was written for any of the calls.
                Assert.Equal(new[] { run.At("a.pfs") }, Directory.GetFiles(run.Folder));
            }
        }

        [Fact]
        public void StartLogsThatTheLicenceIsRefused()
        {
            using (Scenario run = new Scenario())
            {
                // The licence check fails in this process, so the message goes both to standard
                // output and to setup.log, named after the setup.
                string setup = run.Setup();
                var result = Start(run.Folder, setup);
                Assert.Equal(0, result.Code);
                Assert.Contains("License is not acquired.  Simulation will not start.", result.Output);
                Assert.Contains("License is not acquired.  Simulation will not start.", File.ReadAllText(run.At("setup.log")));
            }
        }
    }
}
