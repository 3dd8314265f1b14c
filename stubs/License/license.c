/* Stand-in for the native licence client (LicManCliWrapper2004.dll and ams2004.dll).
 * Built by gcc into both files next to the engine. The licence server cannot be had here, so
 * every request is refused: no argument, key, setting or variable makes it pass. */

int RequestLicenseWin(int rndNum, const char *moduleName, const char *subModuleName,
                      int versionMajor, int versionMinor, int maxNode1, int maxNode2,
                      const char *maxNode3, const char *maxNode4, int startTimer)
{
    return 1;
}

int Lic_ErrorCode(int x)
{
    return 0;
}
