using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DHI.Generic.MikeZero.DFS.dfs123;
using DHI.Generic.MikeZero.DFS;

namespace DHI.Discharge.Engine
{
    /// <summary>
    /// Calculator class to read from dfs2 files
    /// </summary>
    public class GridCalculator : Calculator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GridCalculator"/> class.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="resultFile">The result file.</param>
        public GridCalculator(DateTime from, DateTime to, FileInfo resultFile) : base(CalculatorType.Grid, from, to, resultFile)
        {
            try
            {
                _inputDfs2File = DfsFileFactory.Dfs2FileOpen(resultFile.FullName);
                _setDates();
                CanRun = true;
            }
            catch (Exception e)
            {
                SingletonLogger.Instance.Error($@"ERROR: Cannot read dfs2 file {resultFile.FullName} ({e.Message})");
            }
            // Only the header is used after this, so the file is not kept open.
            _inputDfs2File?.Close();
        }

        /// <summary>
        /// Sets the start and end date times of the dfs2 file.
        /// </summary>
        private void _setDates()
        {
            // The start is the last step at or before ExtractFrom, and the end is the first step
            // at or after ExtractTo. If no such step exists, Last() or First() throws, the
            // constructor catches it, and CanRun stays false.
            List<DateTime> all = _inputDfs2File.FileInfo.TimeAxis.GetDateTimes().ToList();
            List<DateTime> temp = all.Where(e => e <= ExtractFrom).ToList();
            temp.Sort();
            _startTimestep = all.IndexOf(temp.Last());
            temp = all.Where(e => e >= ExtractTo).ToList();
            temp.Sort();
            _endTimestep = all.IndexOf(temp.First());
        }

        private Dfs2File _inputDfs2File;
        private int _startTimestep;
        private int _endTimestep;
        /// <summary>
        /// Since the dfs2 files can only admit 8 pixels extraction, a group  of dfs2 cells can be splitted into more then one node. <Full line name, List of nodes> 
        /// </summary>
        private Dictionary<string, List<string>> _splittedTimeseries = new Dictionary<string, List<string>>();
        /// <summary>
        /// List of nodes name after splitting long lines.
        /// </summary>
        private List<string> _names = new List<string>();
        /// <summary>
        /// Sets the new PFS file. 
        /// </summary>
        /// <returns></returns>
        private List<string> _setPFS(List<DischargeLine> crossSections)
        {
            List<string> lines = new List<string>();
            // The names are reset on every build because CleanLogs deletes one log per name, and
            // the groups of each split line because the merge adds every group it lists.
            _names = new List<string>();
            _splittedTimeseries = new Dictionary<string, List<string>>();
            lines.Add($@"// Created     : 2015-05-21 17:35:29");
            lines.Add($@"// DLL id      : C:\Program Files (x86)\DHI\2016\bin\x64\pfs2004.dll");
            lines.Add($@"// PFS version : Apr 13 2015 19:17:53");
            lines.Add($@"            ");
            lines.Add($@"[M21HD_DischargeCalculation]");
            lines.Add($@"    CLSID = '{{0ACE97F9-E4C6-11D1-9825-00600853EC23}}'");
            lines.Add($@"    TypeName = 'M21HD_DischargeCalculation'");
            lines.Add($@"    CREATEDTIME = '2015-05-21T17:35:23'");
            lines.Add($@"    MODIFIEDTIME = '2015-05-21T17:35:23'");
            lines.Add($@"   NOTES = ''");
            foreach (var xs in crossSections)
            {
                // A discarded line, such as a multi-part one, may have no polyline to place on the
                // grid.
                if (!xs.IsValid)
                    continue;
                xs.SetDFS2File(_inputDfs2File);
                if (xs.HasValid2D)
                {
                    var cells = _cellsGrouping(xs.DFS2Line);
                    foreach (KeyValuePair<int, List<JK>> cell in cells)
                    {
                        string name = xs.Name;
                        // A line with more than 8 cells gets one setup per group, each named with
                        // a group suffix. These names are recorded so the group outputs can be
                        // merged afterwards under the full line name.
                        if (cells.Count > 1)
                        {
                            name = xs.Name + "_" + cell.Key.ToString();
                            xs.Splitted = true;
                            if (_splittedTimeseries.Keys.Contains(xs.Name))
                            {
                                _splittedTimeseries[xs.Name].Add(name);
                            }
                            else
                            {
                                var names = new List<string>();
                                names.Add(name);
                                _splittedTimeseries.Add(xs.Name, names);
                            }
                        }
                        int k = 1;
                        lines.Add($@"  [Setup]");
                        // Single quotes are removed because the name itself is written inside
                        // single quotes.
                        lines.Add($@"      Name = '{name.Replace("'", "")}'");
                        _names.Add(name);
                        lines.Add($@"      InputFileName = |{ModelResultFile.FullName}|");
                        lines.Add("      NoCrossSectionPoints = " + cell.Value.Count);
                        foreach (JK jk in cell.Value)
                        {
                            lines.Add($@"      CoordinateSet_{k.ToString()} = {jk.J.ToString()}, {jk.K.ToString()}");
                            k++;
                        }
                        lines.Add($@"      FirstTimeStep = {_startTimestep.ToString()}");
                        lines.Add($@"      LastTimeStep = {_endTimestep.ToString()}");
                        lines.Add($@"      StepsBetween = 1");
                        lines.Add($@"      OutputFileName = |{name}.dfs0|");
                        lines.Add($@"      OutputFileTitle = 'Flow through (x1,y1) - (xn,yn).'");
                        lines.Add($@"   EndSect  // Setup");
                    }
                }
            }
            lines.Add($@"            ");
            lines.Add($@"EndSect  // M21HD_DischargeCalculation ");
            return lines;
        }
        /// <summary>
        /// Cleans the logs.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void CleanLogs(string folder)
        {
            string logName;
            foreach (string name in _names)
            {
                logName = Path.Combine(folder, name + ".log");
                File.Delete(logName);
            }
        }
        /// <summary>
        /// Groups the cells into groups of 8 which is the maximum that can be extracted from a dfs2 file
        /// </summary>
        /// <param name="cells">The cells.</param>
        /// <returns></returns>
        private Dictionary<int, List<JK>> _cellsGrouping(IList<JK> cells)
        {
            int i = 0;
            // The sentinel (-1, -1) never equals a real cell, so the first cell is always kept.
            // After that, only repeats of the immediately preceding cell are skipped.
            JK previous = new JK(-1, -1);
            Dictionary<int, List<JK>> resultDictionary = new Dictionary<int, List<JK>>();
            resultDictionary.Add(i, new List<JK>());
            foreach (JK jk in cells)
            {
                if (previous.J != jk.J || previous.K != jk.K)
                {
                    // Groups hold at most 8 cells, and each group starts at the last cell of the
                    // one before so no segment of the line is lost. For example, 19 cells give
                    // groups 0, 1 and 2 with 8, 8 and 5 cells.
                    if (resultDictionary[i].Count == 8)
                    {
                        i++;
                        resultDictionary.Add(i, new List<JK>());
                        resultDictionary[i].Add(previous);
                        resultDictionary[i].Add(jk);
                    }
                    else
                    {
                        resultDictionary[i].Add(jk);
                    }
                }
                previous = jk;
            }
            return resultDictionary;
        }
        /// <summary>
        /// Runs this progress.
        /// </summary>
        /// <param name="crossSections">The cross sections.</param>
        public void Run(List<DischargeLine> crossSections)
        {
            if (CanRun)
            {
                var pfsContent = _setPFS(crossSections);
                // The order matters: the tool runs first, its log is checked, and the split
                // outputs are merged before each line reads its own file by its full name.
                Run(pfsContent);
                _checkLogFile();
                _mergeDfs0();
                FileInfo tmp;
                Timeseries ts;
                foreach (DischargeLine xs in crossSections)
                {
                    if (xs.IsValid)
                    {
                        tmp = new FileInfo(Path.Combine(CalculatorPfs.DirectoryName, xs.Name + ".dfs0"));
                        if (xs.Splitted)
                        {
                            ts = new Timeseries(tmp, Timeseries.TimeseriesType.Standard);
                        }
                        else
                        {
                            ts = new Timeseries(tmp, Timeseries.TimeseriesType.OutputFromM21HD_DischargeCalculation);
                        }
                        if (!ts.ErrorReading)
                        {
                            xs.Flow2D = ts;
                        }
                        else
                        {
                            xs.IsValid = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Checks the log file and adds the to the log system what could not be extracted.
        /// </summary>
        private void _checkLogFile()
        {
            for (int i = 0; i < Log.Count; i++)
            {
                string line = Log[i].Trim();
                if (line.Contains($@"Tool returned"))
                {
                    string[] lineSplitted = line.Replace("Tool returned", "ToolReturned").Split(' ');
                    if (lineSplitted.Count() > 1 && lineSplitted[1] != "OK.")
                    {
                        // This assumes the setup name line appears three lines before the result
                        // line in the tool log.
                        SingletonLogger.Instance.Error($@"ERROR: The dfs2 discharge line failed for {Log[i - 3].Replace("Setup name: ", "")}");
                    }
                }
            }
        }
        /// <summary>
        /// Merges the dfs0 when a line in splitted.
        /// </summary>
        private void _mergeDfs0()
        {
            FileInfo original;
            Timeseries mergedTs;
            FileInfo toBeMerged;
            Timeseries toBeMergedTs;
            foreach (KeyValuePair<string, List<string>> it in _splittedTimeseries)
            {
                original = new FileInfo(Path.Combine(CalculatorPfs.DirectoryName, it.Key + ".dfs0"));
                // A merged file from an earlier run is removed, so the merge starts from nothing.
                original.Delete();
                mergedTs = new Timeseries(original, Timeseries.TimeseriesType.WillBeInterpolated);
                foreach (string name in it.Value)
                {
                    toBeMerged = new FileInfo(Path.Combine(CalculatorPfs.DirectoryName, name + ".dfs0"));
                    toBeMergedTs = new Timeseries(toBeMerged, Timeseries.TimeseriesType.OutputFromM21HD_DischargeCalculation_ToMerge);
                    if (!toBeMergedTs.ErrorReading)
                    {
                        mergedTs.AddTimeseries(toBeMergedTs);
                    }
                }
                // The merged series is saved under the full line name, which is the file that Run
                // reads for split lines.
                mergedTs.Save(string.Empty, true);
            }
        }
    }
}
