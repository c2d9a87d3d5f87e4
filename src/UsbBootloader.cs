/*
 * Drives a device bootloader over a USB HID link by building command frames, sending them, reading
 * single reports back and unpacking the replies. SendCommand puts a command byte and, for program
 * commands, a batch of records from the shared HexFileParser into _Buff. It then appends a CRC and
 * byte-stuffs the result into _TxPacket between SOH and EOT. GetBootloaderVersion sends
 * READ_BOOT_INFO and passes the reply through BuildRxFrame and HandleResponse, which store the
 * version bytes. DownloadHexFile opens the hex file, erases the chosen memory, then repeats
 * program commands until the parser reports end of file or a send or read fails.
 */
using System;
using System.Windows.Forms;

namespace SwUpdateApp
{
    class UsbBootloader
    {
        /// <summary>
        /// Selects which erase and program commands DownloadHexFile sends.
        /// </summary>
        public enum PeregrineMemory
        {
            PIC_FLASH = 0,
            DSP_FLASH,
        };

        /// <summary>
        /// SOH opens a frame and EOT closes it, and DLE goes in front of any of the three when it
        /// occurs inside the data.
        /// </summary>
        private const byte SOH = 0x01;
        private const byte EOT = 0x04;
        private const byte DLE = 0x10;

        /// <summary>
        /// _Buff holds the raw command byte, payload and CRC, and _TxPacket holds the same bytes
        /// after escaping, wrapped in SOH and EOT.
        /// </summary>
        byte[] _Buff = new byte[1000];
        byte[] _TxPacket = new byte[1000];

        HexFileParser _hexFileParser;

        /// <summary>
        /// RxData and RxDataLen are fields, so a reply frame split over several reports keeps
        /// building across calls to BuildRxFrame.
        /// </summary>
        int RxDataLen;
        byte[] RxData = new byte[255];
        EvdavioHidBootloader _deviceUsbInterface;
        private byte _bootloaderMajorVer;
        private byte _bootloaderMinorVer;
        /// <summary>
        /// SendCommand sets this when the parser reports end of file, and DownloadHexFile clears it
        /// before its program loop and keeps looping until it is set.
        /// </summary>
        private bool _fileDownloadComplete;

        /// <summary>
        /// Each command is sent as the first body byte, and the codes run upward from 1, so
        /// PROGRAM_FLASH is 3 and PROGRAM_DSP_FLASH is 7.
        /// </summary>
        public enum UsbBootloaderCommand
        {
            READ_BOOT_INFO = 0x01,
            ERASE_FLASH,
            PROGRAM_FLASH,
            READ_CRC,
            JMP_TO_APP,
            ERASE_DSP_FLASH,
            PROGRAM_DSP_FLASH,
        }

        /// <summary>
        /// Creates the parser and the HID interface, subscribes the handler and looks for the
        /// device with this vid and pid; the version reads 0.0 until a reply is parsed.
        /// </summary>
        public UsbBootloader(int vid, int pid)
        {
            _hexFileParser = new HexFileParser();

            _deviceUsbInterface = new EvdavioHidBootloader(vid, pid);
            _deviceUsbInterface.usbEvent+=new usbGenericHidCommunications.usbGenericHidCommunication.usbEventsHandler(usbHidEventCatcher);
            _deviceUsbInterface.findTargetDevice();

            _bootloaderMajorVer = 0;
            _bootloaderMinorVer = 0;
        }

        //Function to check whether we are connected to a bootloader device.
        public bool IsDeviceConnected()
        {
            return _deviceUsbInterface.isDeviceAttached;
        }

        //Method called by the GUI to send a command to the new pic.
        public bool SendCommand(UsbBootloaderCommand cmd, int Retries, int DelayInMs)
        {
            int crc;
            int BufIdx = 0;
            bool eof;
            byte[] data = null;
            int len;
            // One record is read before the loop and ten more inside it, so each program command
            // carries up to eleven hex records.
            UInt32 totalRecordsToSnd = 10;
            int idx = 0;

            switch (cmd)
            {
                case UsbBootloaderCommand.READ_BOOT_INFO:
                    _Buff[BufIdx++] = (byte)cmd;
                    break;
                case UsbBootloaderCommand.ERASE_FLASH:
                    _Buff[BufIdx++] = (byte)cmd;
                    break;
                case UsbBootloaderCommand.ERASE_DSP_FLASH:
                    _Buff[BufIdx++] = (byte)cmd;
                    break;
                case UsbBootloaderCommand.JMP_TO_APP:
                    _Buff[BufIdx++] = (byte)cmd;
                    break;
                case UsbBootloaderCommand.PROGRAM_FLASH:
                case UsbBootloaderCommand.PROGRAM_DSP_FLASH:
                    _Buff[BufIdx++] = (byte)cmd;

                    // Each record is read into a fresh buffer the size of _Buff and then copied
                    // into _Buff at BufIdx.
                    data = new byte[_Buff.Length];

                    len = _hexFileParser.GetNextHexRecord(ref data, _Buff.Length - 5, out eof);
                    // A zero-length first record sends nothing: the method returns true with the
                    // completion flag set if the parser hit end of file, and false otherwise.
                    if (len == 0)
                    {
                        if (eof == true)
                        {
                            _fileDownloadComplete = true;
                            return true;
                        }
                        return false;
                    }
                    if (data != null)
                        Array.Copy(data, 0, _Buff, BufIdx, len);
                    BufIdx += len;

                    // End of file only sets the flag, so the loop still runs all ten passes and
                    // the batch gathered so far is then sent.
                    for (; totalRecordsToSnd > 0; totalRecordsToSnd--)
                    {
                        data = new byte[_Buff.Length];
                        len = _hexFileParser.GetNextHexRecord(ref data, _Buff.Length - 5, out eof);
                        if (eof == true)
                            _fileDownloadComplete = true ;
                        if (data != null)
                            Array.Copy(data, 0, _Buff, BufIdx, len);
                        BufIdx += len;
                    }
                    break;
                default:
                    return false;
            }
            // The CRC covers the command byte and the payload and is appended low byte first, so a
            // CRC of 0x1A2B adds 0x2B and then 0x1A.
            crc = CRC.CalculateCrc(_Buff, BufIdx);
            _Buff[BufIdx++] = (byte)crc;
            _Buff[BufIdx++] = (byte)(crc >> 8);

            // Any SOH, EOT or DLE in the body gets a DLE in front, so data is never read as a
            // frame boundary; a body byte 0x04 is sent as 0x10 0x04.
            _TxPacket[idx++] = SOH;
            for (int i = 0; i < BufIdx; i++)
            {
                if ((_Buff[i] == EOT) || (_Buff[i] == SOH) || (_Buff[i] == DLE))
                    _TxPacket[idx++] = DLE;
                _TxPacket[idx++] = _Buff[i];
            }
            _TxPacket[idx++] = EOT;

            // Only idx bytes are written, which covers SOH, the escaped body and EOT.
            return _deviceUsbInterface.WriteUsbPacket(_TxPacket, idx);
        }

        /// <summary>
        /// Subscribed in the constructor; it does nothing with HID events.
        /// </summary>
        public void usbHidEventCatcher(Object sender, EventArgs e) { }

        private void parseDataFromDevice(byte[] dataFromDevice)
        {
            // The scan stops at the first complete frame, so any bytes after its EOT in the same
            // report are not examined.
            bool framePresent = BuildRxFrame(dataFromDevice, dataFromDevice.Length);

            if (framePresent)
            {
                HandleResponse();
            }
        }

        /// <summary>
        /// Removes the escaping into RxData and restarts at each unescaped SOH. It returns true
        /// only when an unescaped EOT closes a frame whose last two bytes match the CRC of the
        /// bytes before them, with at least one content byte.
        /// </summary>
        private bool BuildRxFrame(byte[] buff, int buffLen)
        {
            bool escapeNext =  false;
            int  targetCrc;
            bool frameComplete = false;
            int idx = 0;

            while ((buffLen > 0) && (frameComplete == false))
            {
                buffLen--;
                // When the frame nears the end of the 255-byte array it is dropped and filling
                // starts again from zero, so writes stay in bounds.
                if (RxDataLen >= RxData.Length - 2)
                    RxDataLen = 0;
                switch (buff[idx])
                {
                    case SOH:
                        if (escapeNext == true)
                        {
                            RxData[RxDataLen++] = buff[idx];
                            escapeNext = false;
                        }
                        else
                            RxDataLen = 0;
                        break;
                    case EOT:
                        if (escapeNext == true)
                        {
                            RxData[RxDataLen++] = buff[idx];
                            escapeNext = false;
                        }
                        else if (RxDataLen > 1)
                        {
                            // The CRC sits at the end of the frame low byte first, as SendCommand
                            // appends it; with RxDataLen 5, bytes 0 to 2 are checked against bytes
                            // 3 and 4.
                            targetCrc = RxData[RxDataLen - 2] & 0xFF;
                            targetCrc |= (RxData[RxDataLen - 1] << 8) & 0xFF00;
                            if ((CRC.CalculateCrc(RxData, RxDataLen - 2) == targetCrc) && (RxDataLen > 2))
                                frameComplete = true;
                        }
                        break;
                    case DLE:
                        // An unescaped DLE makes the next byte literal.
                        if (escapeNext == true)
                        {
                            RxData[RxDataLen++] = buff[idx];
                            escapeNext = false;
                        }
                        else
                            escapeNext = true;
                        break;
                    default:
                        RxData[RxDataLen++] = buff[idx];
                        escapeNext = false;
                        break;
                }
                idx++;
            }
            return frameComplete;
        }

        private void HandleResponse()
        {
            // Byte 0 is read as the echoed command, and bytes 1 and 2 are stored as the major and
            // minor version for every reply type; the switch below does nothing more.
            UsbBootloaderCommand command = (UsbBootloaderCommand)RxData[0];
            _bootloaderMajorVer = RxData[1];
            _bootloaderMinorVer = RxData[2];
            switch (command)
            {
                case UsbBootloaderCommand.READ_BOOT_INFO:
                    break;
                case UsbBootloaderCommand.ERASE_FLASH:
                    break;
                case UsbBootloaderCommand.PROGRAM_FLASH:
                    break;
                case UsbBootloaderCommand.READ_CRC:
                    break;
                default:
                    break;
            }
            return;
        }

        public string  GetBootloaderVersion()
        {
            bool usbStatus = SendCommand(UsbBootloaderCommand.READ_BOOT_INFO, 10, 100);
            System.Threading.Thread.Sleep(50);
            // If the send or the read fails, the version stays as last stored, so a device that
            // never answered reports 0.0.
            if (usbStatus == true)
            {
                byte[] rdBuff = new byte[65];
                bool status = _deviceUsbInterface.ReadSingleUsbReport(ref rdBuff);
                if (status == true)
                {
                    parseDataFromDevice(rdBuff);   //process the incoming packet.
                }
            }
            // Formats the version as major.minor, for example 1.4 for bytes 1 and 4.
            return String.Format("{0}.{1}", _bootloaderMajorVer, _bootloaderMinorVer);
        }

        public bool DownloadHexFile(string fileName, PeregrineMemory targetMemory, ProgressBar progressBar, TextBox textBox)
        {
            bool status = false;
            int recCount = 0;

            status = _hexFileParser.OpenHexFile(fileName);
            // Nothing to write: the flash is left as it is.
            if (status == false)
                return status;

            // The bar counts program commands of about ten records each and is scaled by 0.9,
            // using integer division first; 1000 records give 100 and then a Maximum of 90.
            int progBarTotal = _hexFileParser.GetNumRecords() / 10;
            progBarTotal = (int)(progBarTotal * 0.9f);
            progressBar.Enabled = true;
            progressBar.Minimum = 0;
            progressBar.Maximum = progBarTotal;
            progressBar.Value = 0;
            switch (targetMemory)
            {
                case PeregrineMemory.PIC_FLASH:
                    textBox.AppendText("Erasing system flash. ");
                    status = SendCommand(UsbBootloaderCommand.ERASE_FLASH, 10, 100);
                    // The PIC erase is followed by a fixed 5 s wait on the calling thread before
                    // any program command.
                    System.Threading.Thread.Sleep(5000);
                    break;
                case PeregrineMemory.DSP_FLASH:
                    textBox.AppendText("Erasing dsp flash. ");
                    status = SendCommand(UsbBootloaderCommand.ERASE_DSP_FLASH, 10, 100);
                    // The DSP erase waits 30 s and moves the bar one step each second, then resets
                    // the bar to the download range.
                    int delay = 30;
                    progressBar.Minimum = 0;
                    progressBar.Maximum = delay;
                    while (delay > 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                        delay--;
                        progressBar.Increment(1);
                    }
                    progressBar.Minimum = 0;
                    progressBar.Maximum = progBarTotal;
                    progressBar.Value = 0;

                    break;
            }
            byte[] rdBuff = new byte[65];
            // Cleared here, before the program loop, so a flag left set by an earlier download
            // does not end this one at once.
            _fileDownloadComplete = false;
            if (status == true)
            {
                textBox.AppendText("Done.\n");
                switch (targetMemory)
                {
                    case PeregrineMemory.PIC_FLASH:
                        textBox.AppendText("Downloading system firmware.\n");
                        break;
                    case PeregrineMemory.DSP_FLASH:
                        textBox.AppendText("Downloading dsp firmware.\n");
                        break;
                }

                // Each pass sends one program command and reads one reply report; only whether the
                // read succeeded is checked, and the reply is not parsed.
                while (status == true && _fileDownloadComplete == false)      // we are in the middle of a downloading a HEX file
                {
                    switch (targetMemory)
                    {
                        case PeregrineMemory.PIC_FLASH:
                            status = SendCommand(UsbBootloaderCommand.PROGRAM_FLASH, 10, 100);
                            break;
                        case PeregrineMemory.DSP_FLASH:
                            status = SendCommand(UsbBootloaderCommand.PROGRAM_DSP_FLASH, 10, 100);
                            break;
                    }
                    if (status == true)
                    {
                        System.Threading.Thread.Sleep(5);
                        rdBuff = new byte[65];
                        status = _deviceUsbInterface.ReadSingleUsbReport(ref rdBuff);

                        // recCount counts commands, not records, matching the divide-by-ten
                        // scaling of Maximum, and once it passes Maximum the bar is held full.
                        recCount++;
                        if (recCount <= progressBar.Maximum)
                            progressBar.Value = recCount;                   //you can picture this as upload percent.
                        else
                            progressBar.Value = progressBar.Maximum;
                    }
                }
                // The result depends only on whether end of file was reached, so a failed send or
                // read leaves the flag false and the method returns false.
                if (_fileDownloadComplete)
                    status = true;
                else
                    status = false;

                // The bar is filled only when the erase succeeded; if the erase failed, the loop
                // is skipped and false is returned.
                progressBar.Value = progressBar.Maximum;
            }
            return status;
        }
    }
}
