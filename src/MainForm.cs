/*
 * Finds an instrument either on a serial port whose description starts with "EVDAVIO" or as a USB
 * HID bootloader, shows its model, serial number and software version, and reflashes it from
 * firmware images embedded as resources. The constructor builds the two image resource names and
 * runs a first scan. The scan stores the open port and a UsbBootloader in fields that the update
 * click then reuses. If only the serial port is present, the update switches the instrument into
 * bootloader mode, waits for Windows to finish installing the device, and polls for the
 * bootloader. It then downloads the system hex image and, after that, the DSP image, and the
 * process always exits afterwards.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SwUpdateApp
{
    public partial class MainForm : Form
    {
        #region private constants...

        /// <summary>
        /// Forms part of both firmware resource names and the window title, so changing it changes
        /// which embedded images are looked up.
        /// </summary>
        private const string RELEASE_VERSION = "v1_07";

        private const EvdavioProductEnum _whichProduct = EvdavioProductEnum.PIO9216;

        private const string Dcc1448ModelString = "DCC-1448";
        private const string Pqc3048ModelString = "PQC-3048";
        private const string Pio9216ModelString = "PIO-9216";

        private const string DCC_1448_FIRMWARE_IMAGE_PATH = "SwUpdateApp.SystemFirmwareImages.";
        private const string PQC_3048_FIRMWARE_IMAGE_PATH = "SwUpdateApp.SystemFirmwareImages.PQC3048.";
        private const string PIO_9216_FIRMWARE_IMAGE_PATH = "SwUpdateApp.SystemFirmwareImages.PIO9216.";

        /// <summary>
        /// Every UsbBootloader here is created from this vendor ID and _instrumentUsbPid; the three
        /// product PIDs hold the same value, so the USB IDs alone do not tell the models apart.
        /// </summary>
        private const int MICROCHIP_USB_VID                 = 0x04D8;
        private const int EVDAVIO_DCC_1448_HID_BOOTLOADER_USB_PID = 0x003C;
        private const int EVDAVIO_PQC_3048_HID_BOOTLOADER_USB_PID = 0x003C;
        private const int EVDAVIO_PIO_9216_HID_BOOTLOADER_USB_PID = 0x003C;

        #endregion

        #region private data...

        /// <summary>
        /// Compared with the model the instrument reports; the update button is enabled only on an
        /// exact, case-sensitive match.
        /// </summary>
        private string _supportedModelString;
        /// <summary>
        /// Full manifest resource names, handed unchanged to UsbBootloader.DownloadHexFile.
        /// </summary>
        private string SYSTEM_FIRMWARE_FILE_NAME;
        private string DSP_FIRMWARE_FILE_NAME;

        private int _instrumentUsbPid;
        /// <summary>
        /// Stays open from the scan until the enter-bootloader command is sent; the finalizer
        /// closes it if it is still held.
        /// </summary>
        private System.IO.Ports.SerialPort _evdavioDeviceSerialPort;
        /// <summary>
        /// Result of the most recent IsDeviceConnected check, refreshed whenever a new
        /// UsbBootloader is created.
        /// </summary>
        private bool _evdavioBootloaderConnected;

        private string _detectedModelString;
        private string _detectedSerialNumberString;
        private string _detectedSwVerString;

        private UsbBootloader _deviceBootloader;

        /// <summary>
        /// _downloadStarted and _downloadComplete are read by the session-ending handler to decide
        /// whether to erase flash; _updateSucessfull is what ends the retry loop.
        /// </summary>
        private bool _downloadStarted;
        private bool _downloadComplete;
        private bool _updateSucessfull;
        private int _maxUpdateTrys;

        #endregion

        public MainForm()
        {
            _downloadStarted = false;
            _downloadComplete = false;
            _updateSucessfull = false;
            // One attempt per loop pass in buttonUpdateInstrument_Click, so at most 10 attempts in
            // total.
            _maxUpdateTrys = 10;

            InitializeComponent();

            this.textBoxStatus.ReadOnly = true;

            // Handler for loading assemblies from the embedded resources folder.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, eventArgs) =>
            {
                // A request for an assembly named, say, "Foo" is answered from the resource
                // "SwUpdateApp.Resources.Foo.dll"; version and culture parts of the requested name
                // are dropped by AssemblyName.Name.
                string resourceName = "SwUpdateApp.Resources." +
                          new AssemblyName(eventArgs.Name).Name + ".dll";

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    // Not embedded here: left to the runtime's own search.
                    if (stream == null)
                        return null;
                    // The buffer is sized from the resource stream's length and the whole assembly
                    // image is loaded from these bytes.
                    byte[] assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };

            progressBarDownload.Enabled = false;
            _evdavioDeviceSerialPort = null;
            _evdavioBootloaderConnected = false;
            // The designer sets the form to Minimized; it is restored here before the form is
            // shown.
            this.WindowState = FormWindowState.Normal;

            // With RELEASE_VERSION "v1_07" the system image becomes
            // "SwUpdateApp.SystemFirmwareImages.PIO9216.PIO9216SystemFirmware_v1_07.hex" and the
            // DSP image the same prefix with "PIO9216DspFirmware_v1_07.ldr".
            _instrumentUsbPid = EVDAVIO_PIO_9216_HID_BOOTLOADER_USB_PID;
            _supportedModelString = Pio9216ModelString;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(PIO_9216_FIRMWARE_IMAGE_PATH);
            stringBuilder.Append("PIO9216SystemFirmware_");
            stringBuilder.Append(RELEASE_VERSION);
            stringBuilder.Append(".hex");
            SYSTEM_FIRMWARE_FILE_NAME = stringBuilder.ToString();

            stringBuilder.Clear();
            stringBuilder.Append(PIO_9216_FIRMWARE_IMAGE_PATH);
            stringBuilder.Append("PIO9216DspFirmware_");
            stringBuilder.Append(RELEASE_VERSION);
            stringBuilder.Append(".ldr");
            DSP_FIRMWARE_FILE_NAME = stringBuilder.ToString();
            stringBuilder.Clear();
            stringBuilder.Append("PIO-9216 Update ");
            stringBuilder.Append(RELEASE_VERSION);
            // Replaces the title set in the designer.
            this.Text = stringBuilder.ToString();

            // Runs inside the constructor, so a "No EVDAVIO devices detected." message box can
            // appear before the main window is shown.
            scanForInstrumentsAndUpdateDeviceInfo();
        }

        /// <summary>
        /// Closes the serial port if the form is finalized while it is still held.
        /// </summary>
        ~MainForm()
        {
            if (_evdavioDeviceSerialPort != null)
            {
                _evdavioDeviceSerialPort.Close();
            }
        }

        #region Scan For Instrument Stuff...
        private void buttonScanForInstruments_Click(object sender, EventArgs e)
        {
            scanForInstrumentsAndUpdateDeviceInfo();
        }
        /// <summary>
        /// The serial path wins when both are present: identity fields are read only over the port,
        /// and the bootloader check just decides whether an update is possible without one. A new
        /// UsbBootloader is created on every scan.
        /// </summary>
        private void scanForInstrumentsAndUpdateDeviceInfo()
        {
            // Returns the already-open port when there is one, so a repeated scan does not reopen
            // it.
            _evdavioDeviceSerialPort = scanForEvdavioDeviceSerialPort();
            _deviceBootloader = new UsbBootloader(MICROCHIP_USB_VID, _instrumentUsbPid);
            _evdavioBootloaderConnected = _deviceBootloader.IsDeviceConnected();

            if ((_evdavioDeviceSerialPort == null) && (_evdavioBootloaderConnected == false))
            {
            MessageBox.Show("No EVDAVIO devices detected.", "Scan For Instruments.", MessageBoxButtons.OK);
            return;
            }

            if (_evdavioDeviceSerialPort != null)
            {
                _detectedModelString = getModelString(_evdavioDeviceSerialPort);

                if (String.IsNullOrEmpty(_detectedModelString) == false)
                {
                    // Keeps the text after the first '=' and trims it; with no '=', IndexOf gives
                    // -1, so the whole reply is kept. For example, "X= PIO-9216 " becomes
                    // "PIO-9216".
                    _detectedModelString = _detectedModelString.Substring(_detectedModelString.IndexOf('=') + 1).Trim();
                    textBoxModel.Text = _detectedModelString;
                }

                _detectedSerialNumberString = getSerialNumberString(_evdavioDeviceSerialPort);

                if(String.IsNullOrEmpty(_detectedSerialNumberString) == false)
                {
                    // Takes the text after the first '=' as the model does, but without trimming.
                    _detectedSerialNumberString = _detectedSerialNumberString.Substring(_detectedSerialNumberString.IndexOf('=') + 1);
                    textBoxSerialNumber.Text = _detectedSerialNumberString;
                }

                _detectedSwVerString = getSwVersionString(_evdavioDeviceSerialPort);

                if (String.IsNullOrEmpty(_detectedSwVerString) == false)
                {
                    _detectedSwVerString = _detectedSwVerString.Substring(_detectedSwVerString.IndexOf('=') + 1);
                    _detectedSwVerString = _detectedSwVerString.Trim();
                    textBoxSwVer.Text = _detectedSwVerString;
                }

                // An empty or missing model reply leaves _detectedModelString unequal to the
                // supported model, which takes the error branch.
                if (String.Equals(_supportedModelString, _detectedModelString))
                {
                    // Disabling the scan button keeps a new scan from replacing the port and
                    // bootloader fields that the update uses.
                    this.buttonScanForInstrument.Enabled = false;
                    this.buttonUpdateInstrument.Enabled = true;
                    this.textBoxModel.Enabled = false;
                    this.textBoxSerialNumber.Enabled = false;
                    this.textBoxSwVer.Enabled = false;
                }
                else
                {
                    string message = "Invalid instrument model.  Unable to update.";
                    buttonUpdateInstrument.Enabled = false;
                    this.textBoxStatus.Text = message;
                    MessageBox.Show(message, "Scan For Instruments.", MessageBoxButtons.OK);
                }
            }
            else
            {
                // The instrument is already in bootloader mode, where no identity query is made,
                // so the fields show "unknown".
                if (_evdavioBootloaderConnected)
                {
                    this.buttonScanForInstrument.Enabled = false;
                    this.textBoxModel.Text = "unknown";
                    this.textBoxModel.Enabled = false;
                    this.textBoxSerialNumber.Text = "unknown";
                    this.textBoxSerialNumber.Enabled = false;
                    this.textBoxSwVer.Text = "unknown";
                    this.textBoxSwVer.Enabled = false;
                    this.buttonUpdateInstrument.Enabled = true;
                    this.textBoxStatus.Text = "Connected to instrument, ready to update.";
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs entirely on the UI thread. The explicit Update() calls repaint the status box
        /// between blocking sleeps, and the method never returns because it ends the process.
        /// </summary>
        private void buttonUpdateInstrument_Click(object sender, EventArgs e)
        {
            int updateTrys = 0;
            bool updateSucessfull = false;

            // Retries until one attempt succeeds or the attempt count reaches _maxUpdateTrys. Each
            // attempt re-establishes bootloader mode when needed.
            while ((updateTrys < _maxUpdateTrys) && (_updateSucessfull == false))
            {
                // Counted before the attempt, so the status message shows "Attempt 1 of 10" on the
                // first pass.
                updateTrys++;

                // Bootloader no longer detects the instrument.
                if ((_evdavioBootloaderConnected == true) && (_deviceBootloader.IsDeviceConnected() == false))
                {
                    // Re-probes with a new UsbBootloader, since the existing object no longer sees
                    // the device.
                    _deviceBootloader = new UsbBootloader(MICROCHIP_USB_VID, _instrumentUsbPid);
                    _evdavioBootloaderConnected = _deviceBootloader.IsDeviceConnected();
                }

                // Not in bootloader mode: this block first switches the instrument through its
                // serial port when one is open, then polls for the bootloader.
                if (_evdavioBootloaderConnected == false)
                {
                    if (_evdavioDeviceSerialPort != null)
                    {
                    // Instrument isn't in bootloader mode but we are communicating with the instrument serial port.
                    // So sent the command to enter the bootloader.
                    sendEnterBooloaderCommandToInstrument(_evdavioDeviceSerialPort);
                    // The port is dropped here, so later attempts skip the enter-bootloader
                    // command and only poll for the bootloader.
                    _evdavioDeviceSerialPort.Close();
                    _evdavioDeviceSerialPort = null;
                    this.buttonScanForInstrument.Enabled = false;

                    this.textBoxStatus.Text = "Checking for new device detection.";
                    this.textBoxStatus.Update();
                
                    // Wait for the device detection event to be cleared, then sleep for an additional period.
                    int sleepCount = 60;    // 30 seconds
                    // The bar advances one step per 500 ms tick, so it fills after the 60 ticks
                    // (30 seconds) of this wait.
                    this.progressBarDownload.Enabled = true;
                    this.progressBarDownload.Minimum = 0;
                    this.progressBarDownload.Maximum = sleepCount;
                    this.progressBarDownload.Value = 0;

                    bool pendingInstallEventsFound = false;

                    // Stops early on the first tick at which CMP_WaitNoPendingInstallEvents(0)
                    // returns nonzero. That nonzero return is taken to mean Windows still has a
                    // device install pending.
                    while (sleepCount-- > 0 && pendingInstallEventsFound == false)
                    {
                        progressBarDownload.Increment(1);
                        Thread.Sleep(500);

                        // Check for pending device install event(s) from Windows.
                        int pendingEvents = CMP_WaitNoPendingInstallEvents(0);
                        if (pendingEvents != 0)
                        {
                            pendingInstallEventsFound = true;
                        }
                    }

                    if (pendingInstallEventsFound == true)
                    {
                        this.progressBarDownload.Value = 0;
                            // This wait has no upper bound; it lasts as long as install events
                            // stay pending.
                            while (CMP_WaitNoPendingInstallEvents(0) != 0)
                            {
                            this.textBoxStatus.Text = "Waiting for install to complete.";
                            this.textBoxStatus.Update();
                            Thread.Sleep(500);
                        }

                        // Twenty thousand 1 ms sleeps give at least 20 seconds of extra settling
                        // time after the install finishes.
                        int sleepCount2 = 20000;    // Additional time out after Install event pending has been cleared.
                        while (sleepCount2 > 0)
                        {
                            sleepCount2--;
                            Thread.Sleep(1);
                        }
                    }
                    }

                    // Runs whether or not a port was open, so an instrument that was already
                    // rebooting can still be found.
                    _deviceBootloader = new UsbBootloader(MICROCHIP_USB_VID, _instrumentUsbPid);
                    _evdavioBootloaderConnected = _deviceBootloader.IsDeviceConnected();
                    this.textBoxStatus.Text = "Connecting to instrument.\n";
                    this.textBoxStatus.AppendText("Attempt " + updateTrys + " of " + _maxUpdateTrys + ".\n");
                    this.textBoxStatus.AppendText("\n");
                    this.textBoxStatus.Update();
                    // Polls up to 120 times at 500 ms (about one minute), creating a new
                    // UsbBootloader on each try until one reports the device.
                    int sleepCounter = 120; // One minute
                    this.progressBarDownload.Enabled = true;
                    this.progressBarDownload.Minimum = 0;
                    this.progressBarDownload.Maximum = sleepCounter;
                    this.progressBarDownload.Value = 0;
                    while ((_evdavioBootloaderConnected == false) && (sleepCounter-- > 0))
                    {
                        progressBarDownload.Increment(1);
                        Thread.Sleep(500);
                        Thread.Yield();
                        _deviceBootloader = new UsbBootloader(MICROCHIP_USB_VID, _instrumentUsbPid);
                        _evdavioBootloaderConnected = _deviceBootloader.IsDeviceConnected();
                    }
                }

                // Disabled after the first attempt, so the update cannot be started again while it
                // runs.
                this.buttonUpdateInstrument.Enabled = false;

                // Bootloader detected instrument in bootloader mode.
                if (_evdavioBootloaderConnected)
                {
                    this.buttonScanForInstrument.Enabled = false;
                    this.textBoxStatus.Text = "Connected to instrument.";
                    updateSucessfull = false;

                    // Update the instrument
                    _downloadStarted = true;    // If the session ends during the download, the flash is erased.
                    // On failure the loop tries again until _maxUpdateTrys attempts are used; on
                    // success, setting _updateSucessfull ends the loop.
                    updateSucessfull = updateInstrumentSoftware(this.progressBarDownload);
                    if (updateSucessfull)
                    {
                        _updateSucessfull = true;
                        _downloadComplete = true;
                        _downloadStarted = false;
                    }
                    else
                    {
                        _updateSucessfull = false;
                        _downloadComplete = false;
                        _downloadStarted = false;
                    }
                }
            }

            // Becomes the process exit code: 0 on success, -1 on failure.
            int result;
            StringBuilder sb = new StringBuilder();
            if (_updateSucessfull)
            {
                result = 0;
                textBoxStatus.AppendText("SUCCESS - Update complete.");
                sb.AppendLine("SUCCESS - Firmware update complete.");
            }
            else
            {
                result = -1;
                textBoxStatus.AppendText("ERROR - Update failed.");
                sb.AppendLine("ERROR - Firmware update failed.");
                sb.AppendLine("Please power cycle the instrument and retry update.");
            }
            sb.AppendLine("Press OK to exit.");
            MessageBox.Show(sb.ToString(), "Firmware Update", MessageBoxButtons.OK);
            // Ends the process on both outcomes, so the form is never used after an update
            // attempt.
            Environment.Exit(result);
        }
        #region Instrument Communication Stuff...
        /// <summary>
        /// Only the first port whose description starts with "EVDAVIO" is tried. If it fails to open,
        /// the search stops rather than moving on to another port.
        /// </summary>
        private System.IO.Ports.SerialPort scanForEvdavioDeviceSerialPort()
        {
            System.IO.Ports.SerialPort deviceSerialPort = null;

            // Check to see if we already have a serial device connection.
            if(_evdavioDeviceSerialPort == null)
            {
                // Get the list of available com ports...
                List<COMPortInfo> comPortInfoList = COMPortInfo.GetCOMPortsInfo();

                // Step thru the current com ports looking for a EVDAVIO device...
                foreach (COMPortInfo comPortInfo in comPortInfoList)
                {
                    // Found device.
                    if (comPortInfo.Description.StartsWith("EVDAVIO") == true)
                    {
                        // Open the Port.
                        deviceSerialPort = new System.IO.Ports.SerialPort(comPortInfo.Name);
                        // Bounds each read and write to 500 ms; a slower reply raises
                        // TimeoutException in sendCommandAndReadResponse, which ends the
                        // application.
                        deviceSerialPort.ReadTimeout = 500;
                        deviceSerialPort.WriteTimeout = 500;

                        // If opened on windows, leave it open.
                        try
                        {
                            this.textBoxStatus.Update();
                            deviceSerialPort.Open();
                            break;
                        }
                        catch (System.Exception)
                        {
                            // A null return lets the scan fall back to the bootloader check alone.
                            deviceSerialPort = null;
                            this.textBoxStatus.Text = "Unable to open instrument com port.";
                            this.textBoxStatus.Update();
                            break;
                        }
                    }
                }
            }
            else
            {
                // The existing open port is reused, so a repeated scan does not open it a second
                // time.
                deviceSerialPort = _evdavioDeviceSerialPort;
            }

            return deviceSerialPort;
        }
        private string getModelString (System.IO.Ports.SerialPort deviceSerialPort)
        {
            // Each query writes a short command ending in ':' and returns the reply text up to the
            // next ':'.
            string modelCommand = "#40:";
            return sendCommandAndReadResponse(modelCommand, deviceSerialPort);
        }
        private string getSerialNumberString (System.IO.Ports.SerialPort deviceSerialPort)
        {
            string serialCommand = "#60:";
            return sendCommandAndReadResponse(serialCommand, deviceSerialPort);
        }
        private string getSwVersionString(System.IO.Ports.SerialPort deviceSerialPort)
        {
            string swVerCommand = "#20:";
            return sendCommandAndReadResponse(swVerCommand, deviceSerialPort);
        }
        private void sendEnterBooloaderCommandToInstrument(System.IO.Ports.SerialPort deviceSerialPort)
        {
            // Only written, with no reply read. The update loop then waits for the instrument to
            // reappear as the USB bootloader.
            string HidCommand = "#10:";

            sendCommand(HidCommand, deviceSerialPort);
        }
        #endregion

        #region Instrument Update Stuff...
        /// <summary>
        /// Returns true only when both images download. The DSP image is tried only after the
        /// system image succeeds, and the method returns false when the bootloader is not
        /// connected.
        /// </summary>
        private bool updateInstrumentSoftware(ProgressBar progressBar)
        {
            bool updateSucessfull = false;


            if (_deviceBootloader.IsDeviceConnected())
            {
                string bootloaderVersion = _deviceBootloader.GetBootloaderVersion();

                // Replaces the status text, and the download calls then write their progress into
                // the same box.
                this.textBoxStatus.Text = (string.Format("Bootloader version = {0}.\n", bootloaderVersion));
                updateSucessfull = _deviceBootloader.DownloadHexFile(SYSTEM_FIRMWARE_FILE_NAME, UsbBootloader.PeregrineMemory.PIC_FLASH, progressBar, this.textBoxStatus);
                if (updateSucessfull)
                {
                    updateSucessfull = _deviceBootloader.DownloadHexFile(DSP_FIRMWARE_FILE_NAME, UsbBootloader.PeregrineMemory.DSP_FLASH, progressBar, this.textBoxStatus);
                }
            }
            return updateSucessfull;
        }
        #endregion

        /// <summary>
        /// An IOException from Write shows a message and ends the process, so callers never go on
        /// after a failed send.
        /// </summary>
        private void sendCommand(string command, System.IO.Ports.SerialPort instrumentComPort)
        {
            try
            {
                instrumentComPort.Write(command);
            }
            catch (System.IO.IOException ex)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Unable to communicate with instrument.");
                sb.AppendLine(ex.Message);
                sb.AppendLine("Press OK to exit application.");
                MessageBox.Show(sb.ToString(), "Communication Error", MessageBoxButtons.OK);
                // Ends the process here, with the update's failure code, so that no caller goes on
                // without the instrument.
                Environment.Exit(-1);
            }
        }
        /// <summary>
        /// Any caught failure ends the process, so a caller only ever gets back text that was
        /// actually read, which may be empty.
        /// </summary>
        private string sendCommandAndReadResponse(string command, System.IO.Ports.SerialPort instrumentComPort)
        {
            string returnString = null;

            try
            {
                instrumentComPort.Write(command);
                // ReadTo consumes the ':' terminator and returns only the text before it. A
                // missing terminator ends the read after ReadTimeout with a TimeoutException.
                returnString = instrumentComPort.ReadTo(":");
            }
            catch (System.Exception ex) when (ex is System.IO.IOException || ex is TimeoutException)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Unable to communicate with instrument.");
                sb.AppendLine(ex.Message);
                sb.AppendLine("Press OK to exit application.");
                MessageBox.Show(sb.ToString(), "Communication Error", MessageBoxButtons.OK);
                Environment.Exit(-1);
            }
            return returnString;
        }


        private void MainForm_Load(object sender, EventArgs e)
        {
            // Registered on Load so that ending the Windows session during a download reaches
            // checkDownloadStatusOnExitEvent.
            SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            checkDownloadStatusOnExitEvent();
        }

        /// <summary>
        /// _downloadStarted is cleared after either outcome of the download, so the erase can only
        /// happen while updateInstrumentSoftware is running.
        /// </summary>
        private void checkDownloadStatusOnExitEvent()
        {
            // In the middle of a download, erase the flash causing device to come up in bootloader mode.
            if((_downloadStarted == true) && (_downloadComplete == false) && _deviceBootloader.IsDeviceConnected())
            {
                this.textBoxStatus.Text = "FormClosing event caught, erasing flash.";
                this.textBoxStatus.Update();

                // Waits one second before sending ERASE_FLASH through the still-connected
                // bootloader.
                Thread.Sleep(1000);
                _deviceBootloader.SendCommand(UsbBootloader.UsbBootloaderCommand.ERASE_FLASH, 1, 100);
            }
        }

        /// <summary>
        /// Native Configuration Manager call with a timeout in milliseconds; the loops above pass 0
        /// to poll without blocking.
        /// </summary>
        [DllImport("cfgmgr32.dll")]
        public static extern int CMP_WaitNoPendingInstallEvents(uint timeout);
    }   // End of class
}
