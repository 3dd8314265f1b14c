// Part of the tool stand-ins (ToolboxShell.exe, DataExtractionFM.exe): writes their dfs0 results
// through the dfs stand-in.
using System;
using System.Collections.Generic;
using DHI.Generic.MikeZero;
using DHI.Generic.MikeZero.DFS;

namespace StandInTools
{
    internal static class Dfs0
    {
        /// <summary>
        /// One entry of values a step, one value an item.
        /// </summary>
        public static void Write(string path, string[] items, eumUnit timeUnit, DateTime start, double timeStep, List<float[]> values)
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
