using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Xunit;
using IOPath = System.IO.Path;

// The engine logs through one process-wide logger and clears one shared working folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DHI.Discharge.Engine.Tests
{
    /// <summary>
    /// A folder holding one run's files: lines.shp (attribute "Name"), results, setup.pfs. Runs the
    /// engine as RunEngine joins it once the licence is granted, and keeps what it logs.
    /// </summary>
    internal sealed class Scenario : ILog, IDisposable
    {
        public const string Wkt = "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"Degree\",0.0174532925199433]]";
        public static readonly DateTime T0 = new DateTime(2020, 1, 1);
        public readonly string Folder = IOPath.Combine(IOPath.GetTempPath(), "discharge-tests", Guid.NewGuid().ToString());
        public readonly List<string> Messages = new List<string>();

        static Scenario()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(IOPath.Combine(root, "DHI.Discharge.slnx")))
                root = IOPath.GetDirectoryName(root);
            Environment.SetEnvironmentVariable("DHI_MIKE_2017", IOPath.Combine(root, "bin", "tools"));
        }

        public Scenario()
        {
            Directory.CreateDirectory(Folder);
            SingletonLogger.Instance.Attach(this);
        }

        public void Log(object sender, LogEventArgs e)
        {
            Messages.Add(e.Message);
        }

        public void Dispose()
        {
            SingletonLogger.Instance.Detach(this);
            Directory.Delete(Folder, true);
        }

        public string At(string name)
        {
            return IOPath.Combine(Folder, name);
        }

        public bool Logged(string text)
        {
            return Messages.Any(e => e.Contains(text));
        }

        /// <summary>
        /// One feature a geometry, named L1, L2, ... in order.
        /// </summary>
        public void Shapes(string prj, params Geometry[] shapes)
        {
            Shapefile.WriteAllFeatures(shapes.Select((g, i) => new Feature(g, new AttributesTable { { "Name", "L" + (i + 1) } })), At("lines.shp"), prj);
        }

        public static LineString Line(params double[] xy)
        {
            return new LineString(Enumerable.Range(0, xy.Length / 2).Select(i => new Coordinate(xy[2 * i], xy[2 * i + 1])).ToArray());
        }

        /// <summary>
        /// 1D result at 60 s steps from T0 (11 steps): River A along y = 50 flowing to +x, River B
        /// along y = 150 flowing to -x, each with Q points at chainage 250 and 750. A's discharge is
        /// 10 + i and 20 + i, B's 30 + i and 40 + i at step i.
        /// </summary>
        public void OneD()
        {
            Func<string, double, double, int, object> reach = (name, y, direction, q) => new
            {
                Name = name, DirectionType = 0,
                DigiPoints = new[] { new { X = 500 - direction * 500, Y = y, M = 0.0 }, new { X = 500 + direction * 500, Y = y, M = 1000.0 } },
                GridPoints = new[] { 0, 250, 500, 750, 1000 }.Select(c => new { X = 500 + direction * (c - 500), Y = y, Chainage = (double)c, IsQ = c % 500 != 0 }),
                DataItems = new[] { new { Quantity = "WaterDischarge", IndexList = new[] { 1, 3 },
                    TimeData = new[] { q, q + 10 }.Select(v => Enumerable.Range(0, 11).Select(i => (float)(v + i))) } }
            };
            Json("river.res11", new { Times = Enumerable.Range(0, 11).Select(i => T0.AddMinutes(i)), Reaches = new[] { reach("River A", 50, 1, 10), reach("River B", 150, -1, 30) } });
        }

        /// <summary>
        /// A grid of 10 m cells, 100 by 30, or a mesh of elements every 10 m over the same area;
        /// "P Flux" is p(step) and "Q Flux" 0 everywhere.
        /// </summary>
        public void TwoD(string name, double stepSeconds, int steps, Func<int, float> p, string[] items = null, bool mesh = false, double startMinutes = 0)
        {
            double[] x = mesh ? Enumerable.Range(0, 3000).Select(i => i % 100 * 10.0 + 5).ToArray() : null;
            double[] y = mesh ? Enumerable.Range(0, 3000).Select(i => i / 100 * 10.0 + 5).ToArray() : null;
            Json(name, new
            {
                TimeUnit = "eumUsec", StartTime = T0.AddMinutes(startMinutes), TimeStep = stepSeconds,
                Projection = new { WKTString = Wkt, Longitude = 0.0, Latitude = 0.0, Orientation = 0.0 },
                DeleteValue = 1e-35, Dx = 10, Dy = 10, XCount = 100, YCount = 30, ElementX = x, ElementY = y,
                Items = items ?? new[] { "P Flux", "Q Flux" },
                Data = Enumerable.Range(0, steps).Select(s => new[] { Enumerable.Repeat(p(s), 3000), Enumerable.Repeat(0f, 3000) })
            });
        }

        public void Json(string name, object content)
        {
            File.WriteAllText(At(name), JsonSerializer.Serialize(content));
        }

        public string Setup(string oneD = "river.res11", string twoD = "", string attribute = "Name", int fromMinute = 2, int toMinute = 8)
        {
            File.WriteAllLines(At("setup.pfs"), new[]
            {
                "[CYNORIA_Discharge]",
                "   [OneD_Results]",
                "      OneD_File_Name = |" + oneD + "|",
                "      OneD_Include = " + (oneD != "").ToString().ToLower(),
                "   EndSect  // OneD_Results",
                "   [TwoD_Results]",
                "      TwoD_File_Name = |" + twoD + "|",
                "      TwoD_Include = " + (twoD != "").ToString().ToLower(),
                "   EndSect  // TwoD_Results",
                "   [Cross_Sections]",
                "      CRS_File_Name = |lines.shp|",
                "      Attribute_Name = '" + attribute + "'",
                "   EndSect  // Cross_Sections",
                "   [Output]",
                "      File_Name = |results.dfs0|",
                "      Start_Time = '" + T0.AddMinutes(fromMinute).ToString("yyyy-MM-dd HH:mm:ss") + "'",
                "      End_Time = '" + T0.AddMinutes(toMinute).ToString("yyyy-MM-dd HH:mm:ss") + "'",
                "   EndSect  // Output",
                "EndSect  // CYNORIA_Discharge"
            });
            return At("setup.pfs");
        }

        /// <summary>
        /// What RunEngine does once the licence is granted.
        /// </summary>
        public void Run()
        {
            ToolInputPfsFile input = new ToolInputPfsFile();
            input.Load(At("setup.pfs"));
            new DischargeComputation(input).ProcessDischargeLines();
        }

        /// <summary>
        /// The item names of results_&lt;line&gt;.dfs0 and its values, one array an item.
        /// </summary>
        public (string[] Items, float[][] Values) Output(string line)
        {
            JsonElement file = JsonDocument.Parse(File.ReadAllText(At("results_" + line + ".dfs0"))).RootElement;
            string[] items = file.GetProperty("Items").EnumerateArray().Select(e => e.GetString()).ToArray();
            return (items, items.Select((_, i) => file.GetProperty("Data").EnumerateArray().Select(s => s[i][0].GetSingle()).ToArray()).ToArray());
        }

        public float[] Item(string line, string item)
        {
            var output = Output(line);
            return output.Values[Array.IndexOf(output.Items, item)];
        }

        public static float[] Steps(Func<int, float> value, int from = 2, int to = 8)
        {
            return Enumerable.Range(from, to - from + 1).Select(value).ToArray();
        }
    }
}
