// Stand-in for DataExtractionFM.exe: the discharge through a line over a flexible-mesh result,
// reading the setup with the setup-file stand-in and the data with the dfs stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using DHI.Generic.MikeZero.DFS;
using DHI.Generic.MikeZero.DFS.dfsu;

namespace StandInTools
{
    internal static class Program
    {
        /// <summary>
        /// DataExtractionFM.exe &lt;setup&gt;.
        /// </summary>
        private static int Main(string[] args)
        {
            return Tool.Run(args, log => new DataExtraction(log));
        }
    }

    /// <summary>
    /// At each step the sum over the line's segments of (Q*dx - P*dy), with P and Q of the element
    /// whose centre is nearest the segment's middle (a delete value counts as 0): positive where
    /// water crosses from the right of the line to its left.
    /// </summary>
    internal class DataExtraction : Tool
    {
        public DataExtraction(List<string> log) : base(log, "DataExtractionFM")
        {
        }

        protected override void ReadData(IntPtr pfsHandle)
        {
            try
            {
                DfsuFile mesh = DfsFileFactory.DfsuFileOpen(PfsReadFilename(PfsGetSection(pfsHandle, "INPUT", 1), "file_name", 1, 1, string.Empty));
                IntPtr output = PfsGetSection(PfsGetSection(pfsHandle, "OUTPUTS", 1), "OUTPUT_1", 1);
                IntPtr line = PfsGetSection(output, "LINE", 1);
                List<double[]> points = new List<double[]>();
                IntPtr point;
                for (int n = 1; (point = PfsGetSection(line, "POINT_" + n, 1)) != IntPtr.Zero; n++)
                {
                    points.Add(new[] { PfsReadParam(point, "x", 1, 1, 0.0), PfsReadParam(point, "y", 1, 1, 0.0) });
                }
                int p = mesh.FileInfo.Items.IndexOf("P Flux") + 1;
                int q = mesh.FileInfo.Items.IndexOf("Q Flux") + 1;
                if (points.Count < 2 || p == 0 || q == 0)
                    throw new ArgumentException("The line needs two points and the file the items P Flux and Q Flux.");
                double[] x = mesh.FileInfo.ElementX;
                double[] y = mesh.FileInfo.ElementY;
                int[] nearest = Enumerable.Range(1, points.Count - 1).Select(i =>
                {
                    double midX = (points[i - 1][0] + points[i][0]) / 2, midY = (points[i - 1][1] + points[i][1]) / 2;
                    return Enumerable.Range(0, x.Length).OrderBy(e => (x[e] - midX) * (x[e] - midX) + (y[e] - midY) * (y[e] - midY)).First();
                }).ToArray();
                int first = PfsReadParam(output, "first_time_step", 1, 1, 0);
                int last = PfsReadParam(output, "last_time_step", 1, 1, 0);
                List<float[]> values = new List<float[]>();
                for (int step = first; step <= last; step++)
                {
                    float[] pFlux = mesh.ReadItemTimeStep(p, step).Data;
                    float[] qFlux = mesh.ReadItemTimeStep(q, step).Data;
                    double flow = 0;
                    for (int i = 1; i < points.Count; i++)
                    {
                        int e = nearest[i - 1];
                        double pValue = pFlux[e] == mesh.DeleteValueFloat ? 0 : pFlux[e];
                        double qValue = qFlux[e] == mesh.DeleteValueFloat ? 0 : qFlux[e];
                        flow += qValue * (points[i][0] - points[i - 1][0]) - pValue * (points[i][1] - points[i - 1][1]);
                    }
                    values.Add(new[] { (float)flow });
                }
                WriteDfs0(PfsReadFilename(output, "file_name", 1, 1, string.Empty), new[] { "Discharge" }, mesh.FileInfo.TimeUnit,
                    mesh.FileInfo.GetDateTimes()[first], mesh.FileInfo.TimeStep, values);
                Log.Add("Normal completion");
            }
            catch (Exception e)
            {
                Log.Add(e.Message);
                Log.Add("Abnormal completion");
            }
        }
    }
}
