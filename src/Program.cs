using System;
using System.IO;

namespace DHI.Discharge.Engine
{
    internal static class Program
    {
        /// <summary>
        /// Product name shown by the licence service when the checkout is requested.
        /// </summary>
        private const string module = "MF_WorkBench";

        private static bool hasLicenseMF_WorkBench = false;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With bad arguments the engine never starts and no log file is created; only usage
            // text goes to the console.
            if (IsValidArgs(args))
            {
                RunEngine(args[0]);
            }
        }

        public static void RunEngine(string input)
        {
            // initialize log
            var logFile = Path.ChangeExtension(input, "log");
            // Logger is set up before the licence check so a refused licence is still logged. For
            // "C:\Run\Test.pfs" the log is "C:\Run\Test.log".
            InitializeLogger(logFile);
            
            // check license
            CheckLicense();

            // The flag is only set by CheckLicense, so this branch depends on it having run first.
            if (hasLicenseMF_WorkBench)
            {
                // start running
                SingletonLogger.Instance.Info("MESSAGE Flood Mapping engine started.");
                try
                {

                    // load and read pfs file
                    SingletonLogger.Instance.Info("MESSAGE Loading input pfs file.");
                    ToolInputPfsFile inputPfs = new ToolInputPfsFile();
                    inputPfs.Load(input);   //This command will load pfs file into memory structure. 

                    SingletonLogger.Instance.Info("MESSAGE Reading input data.");
                    DischargeComputation computation = new DischargeComputation(inputPfs);
                    SingletonLogger.Instance.Info("MESSAGE Starting processing.");
                    computation.ProcessDischargeLines();
                }
                catch (OutOfMemoryException)
                {
                    SingletonLogger.Instance.Error("ERROR Running engine failed: Do not have enough memory to run the engine.");
                }
                catch (Exception e)
                {
                    SingletonLogger.Instance.Error("ERROR Running engine failed: " + e.Message);
                }
                finally
                {
                    // Runs after success or any caught error, so the log always ends with this
                    // line when the licence was granted.
                    SingletonLogger.Instance.Info("MESSAGE Engine finish.");
                }
            }
            else
            {
                SingletonLogger.Instance.Info("License is not acquired.  Simulation will not start.");
            }
        }

        private static void CheckLicense()
        {
            // license related
            int licenseWin = LicenseWrapperSimple.RequestLicenseWin(111,
                module, // productName to display when querying the license service
                string.Empty, // featureName
                2017, // no of days the license shall be checked out
                0, // must be 0
                0, // forceCheckout must be 0
                0, // suppressGUI must be 0
                string.Empty, // serverName
                string.Empty, // applName
                1); // numberOfWorkPoints

            // Only a zero return code counts as a granted licence; any other value stops the run.
            hasLicenseMF_WorkBench = (licenseWin == 0);
        }
       
        private static void InitializeLogger(string logFile)
        {
            // Log to file
            ILog file = new LogToFile(logFile);
            SingletonLogger.Instance.Attach(file);

            // Log to console
            ILog console = new LogToConsole();
            SingletonLogger.Instance.Attach(console);
        }

        /// <summary>
        /// Check if the input arguments are valid
        /// </summary>
        /// <param name="args"></param>
        private static bool IsValidArgs(string[] args)
        {
            // Exactly one argument naming an existing file is required; extra arguments are
            // rejected rather than ignored.
            if (null == args || 1 != args.Length ||
                string.IsNullOrEmpty(args[0]) || !File.Exists(args[0]))
            {
                Console.WriteLine("Invalid parameters:");
                Console.WriteLine("    need to specify one input pfs file and make sure this file exists.");
                Console.WriteLine("Example: ");
                Console.WriteLine("    DHI.Discharge.Engine.exe \"C:\\Test Folder\\Test.pfs\"");
                
                return false;
            }

            return true;
        }
    }
}
