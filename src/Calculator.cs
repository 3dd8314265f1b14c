/*
 * Runs an external command-line tool on a generated setup file and collects that tool's log. The
 * constructor picks a template file name from the calculator type and places it in a fresh folder
 * under TEMPFOLDER. It then builds the process start settings, which already need that setup path.
 * Run writes the caller's setup lines, starts the tool, waits for it to exit, and then reads and
 * deletes the log file found beside the setup. Subclasses build the setup text and read Log
 * afterwards to decide whether the tool succeeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using DHI.DHIfl;

namespace DHI.Discharge.Engine
{
    public class Calculator
    {
        /// <summary>
        /// Each value selects the template file name and the subfolder used by the constructor. FM
        /// also selects a different executable in _setProcessStartInfo.
        /// </summary>
        public enum CalculatorType
        {
            Grid,
            FM,
            TimeseriesInterpolation
        }

        private CalculatorType _type;
        /// <summary>
        /// Root folder shared by every instance. Each instance adds its own type and GUID
        /// subfolders beneath it, and DischargeComputation deletes the whole tree after processing.
        /// </summary>
        public static string TEMPFOLDER
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), "MIKEBYDHI", "DischargeCalculator");
            }
        }
        /// <summary>
        /// Never read in this class. DfsuCalculator sets it while loading its input and checks it
        /// before running.
        /// </summary>
        public bool CanRun { get; set; }
        public FileInfo CalculatorPfs
        {
            get { return _calculatorPfs; }
        }
        public DateTime ExtractFrom
        {
            get { return _extractFrom; }
        }
        /// <summary>
        /// Invariant culture keeps the separators as "/" and ":" on any machine locale. The hours
        /// use the 24-hour clock, and each field except the year is padded to two digits.
        /// </summary>
        public string ExtractFromString
        {
            get { return _extractFrom.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture); }
        }
        public DateTime ExtractTo
        {
            get { return _extractTo; }
        }
        public string ExtractToString
        {
            get { return _extractTo.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture); }
        }
        public FileInfo ModelResultFile
        {
            get { return _modelResultFile; }
        }

        private List<Timeseries> _calculatorResultTimeseries = new List<Timeseries>();

        /// <summary>
        /// After Run, holds the tool's log lines. It is replaced by the log file's contents when
        /// that file exists; otherwise a message is appended to whatever it already held.
        /// </summary>
        private List<string> _log = new List<string>();

        public List<string> Log { get { return _log; } }

        private FileInfo _calculatorPfs;

        private DateTime _extractFrom;

        private DateTime _extractTo;

        private FileInfo _modelResultFile;

        private ProcessStartInfo _startInfo;

        public Calculator(CalculatorType type, DateTime from, DateTime to, FileInfo resultFile)
        {
            _extractFrom = from;
            _extractTo = to;
            _modelResultFile = resultFile;
            _type = type;
            string templateName = string.Empty;
            switch (type)
            {
                case CalculatorType.Grid:
                    templateName = "GridDischarge.21t";
                    break;
                case CalculatorType.FM:
                    templateName = "DfsuExtraction.pfs";
                    break;
                case CalculatorType.TimeseriesInterpolation:
                    templateName = "Interpolation.mzt";
                    break;
            }
            // The GUID folder gives each instance its own setup and log files. This path must be
            // assigned before _setProcessStartInfo, because the argument list reads it.
            _calculatorPfs = new FileInfo(Path.Combine(TEMPFOLDER, type.ToString(), Guid.NewGuid().ToString(), templateName));
            _setProcessStartInfo();
            _calculatorPfs.Directory.Create();
        }

        private void _setProcessStartInfo()
        {
            // The environment variable name is "DHI_MIKE_" followed by the root key from its fifth
            // character on, and its value is taken as the install folder. If the variable is
            // unset, mikeFolder is null and Path.Combine throws out of the constructor.
            string root = DHIRegistry.GetRootKey();
            string registry_key = "DHI_MIKE_";
            registry_key += root.Substring(4);
            string mikeFolder = Environment.GetEnvironmentVariable(registry_key);

            _startInfo = new ProcessStartInfo();
            _startInfo.RedirectStandardOutput = true;
            _startInfo.RedirectStandardError = true;
            _startInfo.UseShellExecute = false;
            _startInfo.CreateNoWindow = true;
            // The flexible-mesh tool takes the setup path directly; the toolbox shell needs the
            // "-run" switch before it. Each argument is passed whole, so a path with spaces stays
            // one argument.
            if (_type == CalculatorType.FM)
            {
                _startInfo.FileName = Path.Combine(mikeFolder, "DataExtractionFM.exe");
                _startInfo.ArgumentList.Add(_calculatorPfs.FullName);
            }
            else
            {
                _startInfo.FileName = Path.Combine(mikeFolder, "ToolboxShell.exe");
                _startInfo.ArgumentList.Add("-run");
                _startInfo.ArgumentList.Add(_calculatorPfs.FullName);
            }
        }

        public void Run(List<string> pfs)
        {
            File.WriteAllLines(_calculatorPfs.FullName, pfs);

            if (File.Exists(_calculatorPfs.FullName))
            {
                try
                {
                    Process process = new Process();
                    process.StartInfo = _startInfo;
                    process.Start();
                    // The redirected outputs are read and dropped as they come, so a tool that
                    // writes much cannot fill the pipe and wait on it.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    process.Close();
                    // The tool's log is expected next to the setup file, with the same base name
                    // and a .log extension. Deleting it after reading stops a later Run in the
                    // same folder from picking up a stale log.
                    string log = Path.Combine(_calculatorPfs.DirectoryName, Path.GetFileNameWithoutExtension(_calculatorPfs.Name) + ".log");
                    if (File.Exists(log))
                    {
                        _log = File.ReadAllLines(log).ToList();
                        File.Delete(log);
                    }
                    else
                    {
                        _log.Add("Log file does not exist.");
                    }
                }
                catch (Exception e)
                {
                    SingletonLogger.Instance.Error("ERROR: Cannot run the M21 discharge toolbox: " + e.Message);
                }
            }
        }
    }
}
