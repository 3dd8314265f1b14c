// Part of the tool stand-ins (ToolboxShell.exe, DataExtractionFM.exe): the start that both share,
// and their dfs0 results written through the dfs stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using DHI.Generic.MikeZero;
using DHI.Generic.MikeZero.DFS;
using DHI.SetupEditorEx.Data;

namespace StandInTools
{
    /// <summary>
    /// A kind of setup that a tool runs: ReadData gets the top section named TargetName, or
    /// IntPtr.Zero where the setup is of another kind.
    /// </summary>
    internal abstract class Tool : DhiSePfsGlobalBase
    {
        protected readonly List<string> Log;

        protected Tool(List<string> log, string targetName)
        {
            Log = log;
            TargetName = targetName;
        }

        /// <summary>
        /// &lt;tool&gt; [-run] &lt;setup&gt;: each kind of setup reads the file in turn; the log goes
        /// beside the setup, under its name.
        /// </summary>
        public static int Run(string[] args, params Func<List<string>, Tool>[] kinds)
        {
            string setup = Path.GetFullPath(args[args.Length - 1]);
            List<string> log = new List<string>();
            foreach (Func<List<string>, Tool> kind in kinds)
            {
                kind(log).Load(setup);
            }
            File.WriteAllLines(Path.Combine(Path.GetDirectoryName(setup), Path.GetFileNameWithoutExtension(setup) + ".log"), log);
            return 0;
        }

        /// <summary>
        /// One entry of values a step, one value an item.
        /// </summary>
        protected static void WriteDfs0(string path, string[] items, eumUnit timeUnit, DateTime start, double timeStep, List<float[]> values)
        {
            DfsBuilder builder = DfsBuilder.Create(items[0], "Tool stand-in", 1);
            builder.SetGeographicalProjection(new DfsFactory().CreateProjectionUndefined());
            builder.SetTemporalAxis(new DfsFactory().CreateTemporalEqCalendarAxis(timeUnit, start, 0, timeStep));
            foreach (string item in items)
            {
                DfsDynamicItemBuilder itemBuilder = builder.CreateDynamicItemBuilder();
                itemBuilder.Set(item, eumQuantity.Create(eumItem.eumIDischarge, eumUnit.eumUm3PerSec), DfsSimpleType.Float);
                builder.AddDynamicItem(itemBuilder.GetDynamicItemInfo());
            }
            builder.CreateFile(path);
            IDfsFile file = builder.GetFile();
            foreach (float[] step in values)
            {
                foreach (float value in step)
                    file.WriteItemTimeStepNext(0, new[] { value });
            }
            file.Close();
        }
    }
}
