/*
 * Assigns the numeric codes 0, 1 and 2 to three product identifiers.
 */
using Microsoft.Win32.SafeHandles;
using System.Management;
using usbGenericHidCommunications;

namespace SwUpdateApp
{
    enum EvdavioProductEnum
    {
        DCC1448=0x00,
        PQC3048=0x01,
        PIO9216=0x02,
    };
}
