/*
 * Resamples one item of a dfs0 time series onto a fixed interval between the extraction start and
 * end, using the toolbox interpolation tool. Run builds the setup text, passes it to the base Run,
 * and checks the tool's log. On success it reads the interpolated dfs0 into a time-to-value
 * dictionary; on failure it returns an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ThinkGeo.MapSuite.Core;

namespace DHI.Discharge.Engine
{
    public class Interpolator : Calculator
    {
        private double _seconds;
        private int _itemNb;
        public Interpolator(DateTime from, DateTime to, double seconds, int itemNb, FileInfo dfs0)
            : base(CalculatorType.TimeseriesInterpolation, from, to, dfs0)
        {
            _seconds = seconds;
            _itemNb = itemNb;
        }

        public Dictionary<DateTime, float> Run()
        {
            List<string> pfs = _setPFS();
            base.Run(pfs);
            if (!_failed())
            {
                // The setup names the output "<input base name>_Interpolated.dfs0" without a
                // folder, so it is looked for beside the setup file.
                FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(CalculatorPfs.DirectoryName, System.IO.Path.GetFileNameWithoutExtension(ModelResultFile.FullName) + "_Interpolated.dfs0"));
                Timeseries result = new Timeseries(fi, Timeseries.TimeseriesType.Standard);
                return result.Timesteps;
            }
            else
            {
                return new Dictionary<DateTime, float>();
            }
        }

        private bool _failed()
        {
            // Every log line containing "Tool returned" is checked. Merging that phrase into one
            // token makes the status the second space-separated word, so "Tool returned OK."
            // passes and any other status fails. A log with no such line counts as success.
            for (int i = 0; i < Log.Count; i++)
            {
                string line = Log[i].Trim();
                if (line.Contains("Tool returned"))
                {
                    string[] lineparts = line.Replace("Tool returned", "ToolReturned").Split(' ');
                    if (lineparts.Count() > 1 && lineparts[1] != "OK.")
                    {
                        SingletonLogger.Instance.Error("ERROR: The dfs0 interpolation line failed");
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The input item number, the interval in seconds and the invariant-culture start and end
        /// strings are inserted into a fixed setup. The header comment lines are written unchanged.
        /// </summary>
        public List<string> _setPFS()
        {
            List<string> pfs = new List<string>(){
"// Created     : 2015-05-21 17:35:29",
"// DLL id      : C:\\Program Files (x86)\\DHI\\2016\\bin\\x64\\pfs2004.dll",
"// PFS version : Apr 13 2015 19:17:53",
"            ",  
"[Mz_InterpolateTimeSeries]",
"   CLSID = '{1241E677-5D1E-11D2-98CA-00805F41FBEB}'",
"   TypeName = 'Mz_InterpolateTimeSeries'",
"    CREATEDTIME = '2015-05-21T17:35:23'",
"    MODIFIEDTIME = '2015-05-21T17:35:23'",
"   NOTES = ''",
"   [Setup]",
"      Name = 'Setup Name'",
"      InputFileName = |" + ModelResultFile.FullName + "|",
"      Items = " + _itemNb,
"      Method = 0",
"      Start = '" + ExtractFromString + "'",
"      End = '" + ExtractToString + "'",
"      Interval = " + _seconds,
"      OutputFileName = |" + Path.GetFileNameWithoutExtension(ModelResultFile.FullName) + "_Interpolated.dfs0|",
"      OutputFileTitle = ''",
"   EndSect  // Setup",
"",
"EndSect  // Mz_InterpolateTimeSeries"
};
            return pfs;
        }
    }
}
