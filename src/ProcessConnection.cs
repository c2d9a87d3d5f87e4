/*
 * Builds WMI connection settings that impersonate the caller with privileges enabled, and a scope
 * whose path is "\\" plus the machine name plus path, connected before it is returned. For
 * example, "." and "\root\CIMV2" give "\\.\root\CIMV2".
 */
using System.Management;

namespace SwUpdateApp
{
    class ProcessConnection
    {
        public static ConnectionOptions ProcessConnectionOptions()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;
            options.EnablePrivileges = true;
            return options;
        }

        public static ManagementScope ConnectionScope(string machineName, ConnectionOptions options, string path)
        {
            ManagementScope connectScope = new ManagementScope();
            connectScope.Path = new ManagementPath(@"\\" + machineName + path);
            connectScope.Options = options;
            connectScope.Connect();
            return connectScope;
        }
    }
}
