// Stand-in for ToolboxShell.exe: runs the toolbox setups that the engine writes,
// [M21HD_DischargeCalculation] and [Mz_InterpolateTimeSeries], reading the setup with the
// setup-file stand-in and the data with the dfs stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using DHI.Generic.MikeZero;
using DHI.Generic.MikeZero.DFS;
using DHI.Generic.MikeZero.DFS.dfs123;

namespace StandInTools
{
    internal static class Program
    {
        /// <summary>
        /// ToolboxShell.exe -run &lt;setup&gt;.
        /// </summary>
        private static int Main(string[] args)
        {
            return Tool.Run(args, log => new DischargeCalculation(log), log => new InterpolateTimeSeries(log));
        }
    }

    /// <summary>
    /// Discharge through a line of grid cells: at each step the sum over consecutive cells of
    /// (P*dy - Q*dx) with the two cells' mean fluxes, positive where water crosses from the left of
    /// the cell line to its right. Output items: positive part, negative part, net discharge.
    /// </summary>
    internal class DischargeCalculation : Tool
    {
        public DischargeCalculation(List<string> log) : base(log, "M21HD_DischargeCalculation")
        {
        }

        protected override void ReadData(IntPtr pfsHandle)
        {
            IntPtr setup;
            for (int n = 1; (setup = PfsGetSection(pfsHandle, "Setup", n)) != IntPtr.Zero; n++)
            {
                string input = PfsReadFilename(setup, "InputFileName", 1, 1, string.Empty);
                string output = PfsReadFilename(setup, "OutputFileName", 1, 1, string.Empty);
                Log.Add("Setup name: " + PfsReadParam(setup, "Name", 1, 1, string.Empty));
                Log.Add("Input file: " + input);
                Log.Add("Output file: " + output);
                try
                {
                    Dfs2File grid = DfsFileFactory.Dfs2FileOpen(input);
                    IDfsAxisEqD2 axis = grid.SpatialAxis;
                    int p = grid.FileInfo.Items.IndexOf("P Flux") + 1;
                    int q = grid.FileInfo.Items.IndexOf("Q Flux") + 1;
                    List<int[]> cells = Enumerable.Range(1, PfsReadParam(setup, "NoCrossSectionPoints", 1, 1, 0))
                        .Select(k => new[] { PfsReadParam(setup, "CoordinateSet_" + k, 1, 1, -1), PfsReadParam(setup, "CoordinateSet_" + k, 1, 2, -1) }).ToList();
                    if (p == 0 || q == 0 || cells.Any(c => c[0] < 0 || c[0] >= axis.XCount || c[1] < 0 || c[1] >= axis.YCount))
                        throw new ArgumentException("The fluxes or the cells are not in the grid.");
                    int first = PfsReadParam(setup, "FirstTimeStep", 1, 1, 0);
                    int last = PfsReadParam(setup, "LastTimeStep", 1, 1, 0);
                    List<float[]> values = new List<float[]>();
                    for (int step = first; step <= last; step++)
                    {
                        float[] pFlux = grid.ReadItemTimeStep(p, step).Data;
                        float[] qFlux = grid.ReadItemTimeStep(q, step).Data;
                        double positive = 0, negative = 0;
                        for (int i = 1; i < cells.Count; i++)
                        {
                            int a = cells[i - 1][0] + cells[i - 1][1] * axis.XCount;
                            int b = cells[i][0] + cells[i][1] * axis.XCount;
                            double flow = (pFlux[a] + pFlux[b]) / 2 * (cells[i][1] - cells[i - 1][1]) * axis.Dy
                                        - (qFlux[a] + qFlux[b]) / 2 * (cells[i][0] - cells[i - 1][0]) * axis.Dx;
                            if (flow > 0)
                                positive += flow;
                            else
                                negative += flow;
                        }
                        values.Add(new[] { (float)positive, (float)negative, (float)(positive + negative) });
                    }
                    WriteDfs0(output, new[] { "Positive discharge", "Negative discharge", "Discharge" }, grid.FileInfo.TimeUnit,
                        grid.FileInfo.GetDateTimes()[first], grid.FileInfo.TimeStep, values);
                    Log.Add("Tool returned OK.");
                }
                catch (Exception)
                {
                    Log.Add("Tool returned Error.");
                }
            }
        }
    }

    /// <summary>
    /// One item of a dfs0 from Start to End every Interval seconds, each value interpolated linearly
    /// in time; outside the input's times the nearest end value.
    /// </summary>
    internal class InterpolateTimeSeries : Tool
    {
        public InterpolateTimeSeries(List<string> log) : base(log, "Mz_InterpolateTimeSeries")
        {
        }

        protected override void ReadData(IntPtr pfsHandle)
        {
            IntPtr setup = PfsGetSection(pfsHandle, "Setup", 1);
            if (setup == IntPtr.Zero)
                return;
            try
            {
                IDfsFile input = DfsFileFactory.DfsGenericOpen(PfsReadFilename(setup, "InputFileName", 1, 1, string.Empty));
                int item = PfsReadParam(setup, "Items", 1, 1, 1);
                DateTime start = PfsReadParam(setup, "Start", 1, 1, DateTime.MinValue);
                DateTime end = PfsReadParam(setup, "End", 1, 1, DateTime.MinValue);
                double interval = PfsReadParam(setup, "Interval", 1, 1, 0.0);
                DateTime[] times = input.FileInfo.GetDateTimes();
                float[] data = Enumerable.Range(0, times.Length).Select(i => input.ReadItemTimeStep(item, i).Data[0]).ToArray();
                if (interval <= 0 || times.Length == 0)
                    throw new ArgumentException("Nothing to interpolate.");
                List<float[]> values = new List<float[]>();
                for (DateTime time = start; time <= end; time = time.AddSeconds(interval))
                {
                    int after = Array.FindIndex(times, e => e >= time);
                    if (after <= 0)
                        values.Add(new[] { data[after == 0 ? 0 : times.Length - 1] });
                    else
                        values.Add(new[] { (float)(data[after - 1] + (data[after] - data[after - 1]) * (time - times[after - 1]).TotalSeconds / (times[after] - times[after - 1]).TotalSeconds) });
                }
                WriteDfs0(PfsReadFilename(setup, "OutputFileName", 1, 1, string.Empty), new[] { input.FileInfo.Items[item - 1] }, eumUnit.eumUsec, start, interval, values);
                Log.Add("Tool returned OK.");
            }
            catch (Exception)
            {
                Log.Add("Tool returned Error.");
            }
        }
    }
}
