/* Stand-in for Windows' Configuration Manager (cfgmgr32.dll), built to libcfgmgr32.so beside the
   exe off Windows, where Mono's DllImport finds it. This machine installs no drivers, so no device
   install is ever pending. */
int CMP_WaitNoPendingInstallEvents(unsigned int timeout)
{
    (void)timeout;
    return 0;
}
