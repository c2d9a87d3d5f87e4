using System;

namespace SwUpdateApp
{
    /// <summary>
    /// The bootloader's HID interface. A framed packet goes out as 64-byte reports, and replies are
    /// read one report at a time.
    /// </summary>
    class EvdavioHidBootloader : usbGenericHidCommunications.usbGenericHidCommunication
    {
        private const int REPORT_LENGTH = 64;

        public EvdavioHidBootloader(int vid, int pid) : base(vid, pid)
        {
        }

        /// <summary>
        /// Report ID 0 goes first in each report, and the last report is padded with 0. True when
        /// every report was written.
        /// </summary>
        public bool WriteUsbPacket(byte[] packet, int length)
        {
            for (int offset = 0; offset < length; offset += REPORT_LENGTH)
            {
                byte[] report = new byte[REPORT_LENGTH + 1];
                Array.Copy(packet, offset, report, 1, Math.Min(REPORT_LENGTH, length - offset));
                if (writeRawReportToDevice(report) == false)
                    return false;
            }
            return true;
        }

        public bool ReadSingleUsbReport(ref byte[] report)
        {
            return readSingleReportFromDevice(ref report);
        }
    }
}
