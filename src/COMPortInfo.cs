/*
 * Finds the serial ports of working Plug and Play devices by querying WMI on the local machine's
 * \root\CIMV2 namespace. A connection scope built from ProcessConnection runs the query, and each
 * result's caption is searched for a "(COMn)" group. Only devices whose caption has that group
 * become entries.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;

namespace SwUpdateApp
{
    /// <summary>
    /// A serial port that Windows lists as a working Plug and Play device: Name is "COMn",
    /// Description the device's whole caption, for example "EVDAVIO PIO-9216 (COM7)".
    /// </summary>
    class COMPortInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public static List<COMPortInfo> GetCOMPortsInfo()
        {
            List<COMPortInfo> comPortInfoList = new List<COMPortInfo>();

            ConnectionOptions options = ProcessConnection.ProcessConnectionOptions();
            ManagementScope connectionScope = ProcessConnection.ConnectionScope(Environment.MachineName, options, @"\root\CIMV2");

            // ConfigManagerErrorCode 0 keeps only devices that report no error, so a port whose
            // device shows code 22 is left out.
            ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
            using (ManagementObjectSearcher comPortSearcher = new ManagementObjectSearcher(connectionScope, objectQuery))
            {
                foreach (ManagementObject obj in comPortSearcher.Get())
                {
                    string caption = Convert.ToString(obj["Caption"]);
                    // "Communications Port (COM1)" gives the Name "COM1". A caption without the
                    // group, such as "USB Input Device", does not match, and neither does the
                    // empty string that Convert.ToString makes of a null caption.
                    Match portName = Regex.Match(caption, @"\((COM\d+)\)");
                    if (portName.Success)
                    {
                        COMPortInfo comPortInfo = new COMPortInfo();
                        comPortInfo.Name = portName.Groups[1].Value;
                        comPortInfo.Description = caption;
                        comPortInfoList.Add(comPortInfo);
                    }
                }
            }
            return comPortInfoList;
        }
    }
}
