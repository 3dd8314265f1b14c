using System.Runtime.InteropServices;
using System.Text;
using DHI.DHIfl;

namespace DHI.Discharge.Engine
{
    /// <summary>
    /// Simple class having the full managed signature of the available external function within
    /// the DLL: LicManCliWrapper2004.dll
    /// </summary>
    internal static class LicenseWrapperSimple
    {
        // Private section
        #region Private declarations

        // The dllname that all external calls links to
        private const string LicPath = "LicManCliWrapper2004.dll";

        // Constructor: simply to warm up external wrapping library used 
        private static readonly DHIImportBase _dmyImportBase = new DHIImportBase();

        /// <summary>
        /// Encrypt, just an IntScramble
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        [DllImport("ams2004.dll", CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Ansi, EntryPoint = "Lic_ErrorCode")]
        private static extern int _mzIntScramble(int x);

        #endregion

        // Public section
        #region External Function mappings

        [DllImport(LicPath, EntryPoint = "ConfirmAllLicensesWin")]
        private static extern int _ConfirmAllLicensesWin();

        /// <summary>
        /// The caller supplies the buffer, and the native side writes the message into it.
        /// </summary>
        [DllImport(LicPath, EntryPoint = "GetErrMsg")]
        private static extern int _GetErrMsg(int errNum, StringBuilder errMsg);

        [DllImport(LicPath, EntryPoint = "ReleaseAllLicensesWin")]
        private static extern void _ReleaseAllLicensesWin();
        
        /// <summary>
        /// This overload maps to the ReleaseLicenseWin entry point, even though it shares a name
        /// with the parameterless release.
        /// </summary>
        [DllImport(LicPath, EntryPoint = "ReleaseLicenseWin")]
        private static extern void _ReleaseAllLicensesWin(string moduleName, string subModuleName);

        [DllImport(LicPath, EntryPoint = "RequestLicenseWin")]
        private static extern int _RequestLicenseWin
            (
                int rndNum, 
                string moduleName, string subModuleName,
                int versionMajor, int versionMinor,
                int maxNode1, int maxNode2, string maxNode3, string maxNode4,
                int startTimer
            );
        
        [DllImport(LicPath, EntryPoint = "GetMaxNodesByModuleName")]
        private static extern int _GetMaxNodesByModuleName
            (
                string moduleName,
                out long maxNode1, out long maxNode2, StringBuilder maxNode3, StringBuilder maxNode4
            );

        #endregion

        // Internal section
        #region Internal external wrappers (shadow functions) calling directly the external functions.

        internal static int ConfirmAllLicensesWin()
        {
            return _ConfirmAllLicensesWin();
        }

        internal static int GetErrMsg(int errNum, out string errMsg)
        {
            // A buffer of 256 characters is handed to the native call.
            StringBuilder m = new StringBuilder(256);
            int ee = _GetErrMsg(errNum, m);
            errMsg = m.ToString();
            return ee;
        }

        internal static void ReleaseAllLicensesWin()
        {
            _ReleaseAllLicensesWin();
        }

        internal static void ReleaseLicenseWin(string moduleName, string subModuleName)
        {
                _ReleaseAllLicensesWin(moduleName, subModuleName);
        }
        
        /// <summary>
        ///Request a license, secure strong
        /// </summary>
        /// <param name="rndNum"></param>
        /// <param name="moduleName"></param>
        /// <param name="subModuleName"></param>
        /// <param name="versionMajor"></param>
        /// <param name="versionMinor"></param>
        /// <param name="maxNode1"></param>
        /// <param name="maxNode2"></param>
        /// <param name="maxNode3"></param>
        /// <param name="maxNode4"></param>
        /// <param name="startTimer"></param>
        /// <returns></returns>
        internal static int RequestLicenseWin
        (
            int rndNum,
            string moduleName, string subModuleName,
            long versionMajor, long versionMinor,
            long maxNode1, long maxNode2, string maxNode3, string maxNode4,
            int startTimer
        )
        {
            // The long arguments are narrowed to int to match the native signature.
            int ee = _RequestLicenseWin(rndNum, moduleName, subModuleName, (int)versionMajor, (int)versionMinor, (int)maxNode1, (int)maxNode2, maxNode3, maxNode4, startTimer);
            // The value obtained from rndNum is subtracted from the native result before it is
            // returned.
            ee -= _mzIntScramble(rndNum);
            return ee;
        }
        /// <summary>
        /// Get The maximum desired Nodes from an open license session
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="maxNode1"></param>
        /// <param name="maxNode2"></param>
        /// <param name="maxNode3"></param>
        /// <param name="maxNode4"></param>
        internal static void GetMaxNodesByModuleName(string moduleName, out long maxNode1, out long maxNode2, out string maxNode3, out string maxNode4)
        {
            // Buffers of 256 characters receive the two text node values.
            StringBuilder m3 = new StringBuilder(256);
            StringBuilder m4 = new StringBuilder(256);;
            _GetMaxNodesByModuleName(moduleName, out maxNode1, out maxNode2, m3 ,m4 );
            maxNode3 = m3.ToString();
            maxNode4 = m4.ToString();
        }
        #endregion
    }
}
