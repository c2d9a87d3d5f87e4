// Stand-in for the USB HID library usbGenericHidCommunications: only what EvdavioHidBootloader and
// UsbBootloader call. There is no USB here: the device is reached over loopback TCP, port 47800
// unless the environment variable HID_STANDIN_PORT names another. findTargetDevice sends vid then
// pid as 16-bit big-endian values and the device answers one byte, 1 when it is that device. A
// report is exactly 64 bytes on the wire, both ways.
using System;
using System.Net;
using System.Net.Sockets;

namespace usbGenericHidCommunications
{
    public class usbGenericHidCommunication
    {
        private const int REPORT_LENGTH = 64;
        private const int READ_TIMEOUT_US = 5000000;

        private readonly int _vid;
        private readonly int _pid;
        private Socket _device;

        public delegate void usbEventsHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised when the device is found or lost.
        /// </summary>
        public event usbEventsHandler usbEvent;

        public bool isDeviceAttached { get; private set; }

        public usbGenericHidCommunication(int vid, int pid)
        {
            _vid = vid;
            _pid = pid;
        }

        public void findTargetDevice()
        {
            string port = Environment.GetEnvironmentVariable("HID_STANDIN_PORT");
            byte[] answer = new byte[1];
            try
            {
                _device = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _device.Connect(IPAddress.Loopback, (port == null) ? 47800 : int.Parse(port));
                _device.Send(new byte[] { (byte)(_vid >> 8), (byte)_vid, (byte)(_pid >> 8), (byte)_pid });
                setDeviceAttached(_device.Poll(READ_TIMEOUT_US, SelectMode.SelectRead) &&
                    _device.Receive(answer) == 1 && answer[0] == 1);
            }
            catch (SocketException)
            {
                setDeviceAttached(false);
            }
        }

        /// <summary>
        /// report[0] is the report ID; report[1..64] go out.
        /// </summary>
        protected bool writeRawReportToDevice(byte[] report)
        {
            if (isDeviceAttached == false)
                return false;
            try
            {
                _device.Send(report, 1, REPORT_LENGTH, SocketFlags.None);
                return true;
            }
            catch (SocketException)
            {
                setDeviceAttached(false);
                return false;
            }
        }

        /// <summary>
        /// Waits up to 5 s for the next report into report[1..64]. False on time-out or a dropped
        /// connection; a dropped connection also clears isDeviceAttached.
        /// </summary>
        protected bool readSingleReportFromDevice(ref byte[] report)
        {
            if (isDeviceAttached == false)
                return false;
            try
            {
                for (int count = 0; count < REPORT_LENGTH; )
                {
                    if (_device.Poll(READ_TIMEOUT_US, SelectMode.SelectRead) == false)
                        return false;
                    int received = _device.Receive(report, 1 + count, REPORT_LENGTH - count, SocketFlags.None);
                    if (received == 0)
                    {
                        setDeviceAttached(false);
                        return false;
                    }
                    count += received;
                }
                return true;
            }
            catch (SocketException)
            {
                setDeviceAttached(false);
                return false;
            }
        }

        private void setDeviceAttached(bool attached)
        {
            bool changed = (attached != isDeviceAttached);
            isDeviceAttached = attached;
            if (attached == false)
                _device.Close();
            if (changed && usbEvent != null)
                usbEvent(this, EventArgs.Empty);
        }
    }
}
