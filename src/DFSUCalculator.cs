/*
 * Computes 2D discharge through lines crossing a flexible-mesh (dfsu) result by driving the
 * DataExtractionFM tool. The constructor opens the dfsu only to read its header and time axis. It
 * converts the requested extraction window into first and last timestep indexes, then closes the
 * file. Run then handles each valid DischargeLine in turn: it writes a setup describing that line,
 * runs the tool in the shared instance folder, and checks the log's last line. On success it loads
 * the resulting dfs0 into the line's Flow2D; any failure marks only that line invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DHI.Generic.MikeZero.DFS;
using DHI.Generic.MikeZero.DFS.dfsu;
using ThinkGeo.MapSuite.Core;

namespace DHI.Discharge.Engine
{
    public class DfsuCalculator : Calculator
    {
        /// <summary>
        /// Zero-based positions in the dfsu time axis, set by _setDates and written to the setup as
        /// first_time_step and last_time_step.
        /// </summary>
        private int _startTimestep;
        private int _endTimestep;
        private DfsuFile _inputDfsuFile;
        /// <summary>
        /// When false, each line's vertex order is reversed before being written to the setup.
        /// </summary>
        private bool _oneDExpected;

        public DfsuCalculator(DateTime from, DateTime to, System.IO.FileInfo resultFile, bool oneDExpected)
            : base(CalculatorType.FM, from, to, resultFile)
        {
            this._oneDExpected = oneDExpected;
            // CanRun starts true and is cleared by either failure below. Both steps are still
            // attempted, each logging its own error.
            this.CanRun = true;
            try
            {
                _inputDfsuFile = DfsFileFactory.DfsuFileOpen(resultFile.FullName);
            }
            catch (Exception e)
            {
                SingletonLogger.Instance.Error("ERROR: dfsu file cannot be opened. 2D flow will not be computed. (" + e.Message + ")");
                this.CanRun = false;
            }

            try
            {
                _setDates();
            }
            catch (Exception e)
            {
                SingletonLogger.Instance.Error("ERROR: Error in setting dates from dfsu file. 2D flow will not be computed. (" + e.Message + ")");
                this.CanRun = false;
            }
            // Only the header is used after this, so the file is not kept open.
            _inputDfsuFile?.Close();
        }

        /// <summary>
        /// Lines are processed one after another, and each run overwrites the same setup file in
        /// this instance's folder. Null or already invalid lines are skipped, and an exception
        /// inside the loop invalidates just the current line.
        /// </summary>
        public void Run(List<DischargeLine> crossSections)
        {
            if (!CanRun)
                return;
            foreach (var crossSection in crossSections)
            {
                if (crossSection == null || !crossSection.IsValid)
                    continue;
                try
                {
                    List<string> pfs = _setPFS(crossSection);
                    Run(pfs);
                    // _failed inspects the Log that the base Run has just filled for this line.
                    if (!_failed(crossSection.Name))
                    {
                        // The setup names the output only as "<line name>.dfs0", and the file is
                        // looked for in the setup file's folder.
                        System.IO.FileInfo fi = new System.IO.FileInfo(System.IO.Path.Combine(CalculatorPfs.DirectoryName, crossSection.Name + ".dfs0"));
                        Timeseries result = new Timeseries(fi, Timeseries.TimeseriesType.OutputFromDataExtractionFM);
                        if (!result.ErrorReading)
                        {
                            crossSection.Flow2D = result;
                        }
                        else
                        {
                            SingletonLogger.Instance.Error("ERROR: DataExtractionFM.exe did not generate any dfs0.");
                            crossSection.IsValid = false;
                        }
                    }
                    else
                    {
                        crossSection.IsValid = false;
                    }
                }
                catch (Exception e)
                {
                    SingletonLogger.Instance.Error("ERROR: Tool cannot compute dfsu file's discharge for line " + crossSection.Name + ". This line will be discarded. (" + e.Message + ")");
                    crossSection.IsValid = false;
                }
            }
        }

        private bool _failed(string name)
        {
            // Only an exact "Abnormal completion" as the final log line counts as failure, and the
            // line before it is reported as the reason. An empty Log throws here, which Run's
            // catch turns into an invalid line.
            if (Log[Log.Count - 1] == "Abnormal completion")
            {
                SingletonLogger.Instance.Error("ERROR: Dfsu dicharge could not be calculated for results file " + name + ": " + Log[Log.Count - 2]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the extraction setup with one output block for the given line. The block is
        /// written only when the line is valid and has a polyline, which Run already requires
        /// before calling this.
        /// </summary>
        public List<string> _setPFS(DischargeLine crossSection)
        {
            List<string> pfs = new List<string>();
            pfs.Add("[DataExtractionFM]");
            pfs.Add("");
            pfs.Add("   [INPUT]");
            pfs.Add("     file_name = |" + ModelResultFile.FullName + "|");
            pfs.Add("   EndSect  // INPUT");
            pfs.Add("");
            pfs.Add("   [OUTPUTS]");
            pfs.Add("      number_of_outputs = 1");
            pfs.Add("");
            int i = 1;

            if (crossSection.IsValid && crossSection.Polyline != null)
            {
                pfs.Add("      [OUTPUT_" + i + "]");
                pfs.Add("         file_name = |" + crossSection.Name + ".dfs0|");
                pfs.Add("\t title = 'TEST'");
                pfs.Add("\t type = 4 ");
                pfs.Add("\t format = 0");
                // The delete value and, below, the fallback projection come from the dfsu header
                // object read while loading.
                pfs.Add("\t delete_value = " + _inputDfsuFile.DeleteValueFloat);
                pfs.Add("\t first_time_step = " + _startTimestep);
                pfs.Add("\t last_time_step = " + _endTimestep);
                pfs.Add("\t time_step_frequency = 1");
                pfs.Add("         number_of_variables = 0");
                pfs.Add("");
                pfs.Add("         [PARAMETERS_2D]");
                pfs.Add("         EndSect  // PARAMETERS_2D");
                pfs.Add("");
                pfs.Add("         interpolation_type = 2");
                pfs.Add("         input_format = 1");
                // An empty Projection means no projection file accompanied the shapefile, so the
                // dfsu file's own WKT projection is written instead.
                if (crossSection.Projection != string.Empty)
                {
                    pfs.Add("         coordinate_type = '" + crossSection.Projection + "'");
                }
                else
                {
                    pfs.Add("         coordinate_type = '" + _inputDfsuFile.Projection.WKTString + "'");
                }
                pfs.Add("         number_of_line = 1");
                pfs.Add("");
                pfs.Add("         [DISCHARGE]");
                pfs.Add("            name = 'test'");
                pfs.Add("         EndSect  //  DISCHARGE");
                pfs.Add("");
                pfs.Add("         [LINE]");
                // This count matches the POINT blocks written below, since both come from the same
                // polyline and reversing the points does not change their number.
                pfs.Add("\t    number_of_points = " + crossSection.Polyline.Vertices.Count);
                int ptNb = 1;
                var line = crossSection.Polyline;
                if (!_oneDExpected)
                {
                    line.ReversePoints();
                }
                foreach (Vertex vertex in line.Vertices)
                {
                    pfs.Add("            [POINT_" + ptNb + "]");
                    pfs.Add("              name = 'Point" + ptNb + "'");
                    pfs.Add("              x = " + vertex.X);
                    pfs.Add("              y = " + vertex.Y);
                    pfs.Add("            EndSect  //  POINT_" + ptNb);
                    pfs.Add("");
                    ptNb++;
                }
                pfs.Add("         EndSect  // LINE");
                pfs.Add("");
                pfs.Add("      EndSect  // OUTPUT_" + i);
                i++;
            }

            pfs.Add("");
            pfs.Add("   EndSect  // OUTPUTS");
            pfs.Add("");
            pfs.Add("EndSect // DataExtractionFM");

            return pfs;
        }

        private void _setDates()
        {
            // Chooses the widest set of stored timesteps that encloses the requested period.
            // Example: for timesteps t0..t4, with ExtractFrom between t1 and t2 and ExtractTo
            // between t3 and t4, the start becomes index 1 and the end index 4. A requested time
            // equal to a stored step maps to exactly that step.
            DateTime[] dates = DfsuUtil.GetDateTimes(_inputDfsuFile);
            if (dates == null)
            {
                throw new Exception("Dfsu file's timesteps are not set.");
            }
            if (dates.Count() == 0)
            {
                throw new Exception("Dfsu file has no timesteps.");
            }
            List<DateTime> rawTimesteps = dates.ToList();
            List<DateTime> startDates = rawTimesteps.Where(e => e <= this.ExtractFrom).ToList();
            if (startDates.Count == 0)
            {
                throw new Exception("Dfsu file starts after 'Output Start Date'.");
            }
            else
            {
                startDates.Sort();
                // After sorting, the last candidate is the latest timestep at or before
                // ExtractFrom, and IndexOf converts it back to its position in the unsorted axis.
                _startTimestep = rawTimesteps.IndexOf(startDates.Last());
            }

            List<DateTime> endDates = rawTimesteps.Where(e => e >= this.ExtractTo).ToList();
            if (endDates.Count == 0)
            {
                throw new Exception("Dfsu file ends before 'Output End Date'.");
            }
            else
            {
                endDates.Sort();
                // The first sorted candidate is the earliest timestep at or after ExtractTo.
                _endTimestep = rawTimesteps.IndexOf(endDates.First());
            }

            // Start and end resolving to the same index also throws. For example, From and To both
            // equal to one stored timestep give the same index for each.
            if (_endTimestep <= _startTimestep)
            {
                throw new Exception("Dfsu file 'Output End Date' is before 'Output Start Date'.");
            }
        }
    }
}
