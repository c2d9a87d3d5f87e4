using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

// The tests share the working directory and the instrument stand-in's port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwUpdateApp.Tests
{
    /// <summary>
    /// The instrument stand-in (stubs/instrument.py) running in a new run folder, which becomes the
    /// working directory as the program's is.
    /// </summary>
    sealed class Instrument : IDisposable
    {
        private readonly Process _process;

        public Instrument(string arguments)
        {
            // The folder is changed first so that the script, which inherits the current
            // directory, writes its files into the new run folder.
            MoveToNewRunFolder();
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instrument.py");
            // The script path is quoted so that a base directory containing spaces stays a single
            // argument.
            ProcessStartInfo startInfo = new ProcessStartInfo("python3", "\"" + script + "\" " + arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            _process = Process.Start(startInfo);
            ReadLine();     // The mode that it is ready in.
        }

        public static void MoveToNewRunFolder()
        {
            // A random name gives every call an empty folder, so files left by an earlier test are
            // never seen.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        public string ReadLine()
        {
            return _process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    public class SwUpdateAppTests
    {
        private const string SystemImage = "SwUpdateApp.SystemFirmwareImages.PIO9216.PIO9216SystemFirmware_v1_07.hex";
        private const string NotEmbeddedImage = "SwUpdateApp.SystemFirmwareImages.PIO9216.PIO9216SystemFirmware_v1_06.hex";

        private static Control Find(Form form, string name)
        {
            // Searches nested controls as well, and Single throws unless exactly one control has
            // that name.
            return form.Controls.Find(name, true).Single();
        }

        // UsbBootloader needs the HID library, which only MainForm's constructor makes loadable,
        // so the tests use it in methods of their own, called after that.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadBootloaderVersion()
        {
            return new UsbBootloader(0x04D8, 0x003C).GetBootloaderVersion();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DownloadToSystemFlash(string fileName)
        {
            UsbBootloader bootloader = new UsbBootloader(0x04D8, 0x003C);
            // The progress bar and text box belong to no form, so whatever progress is reported
            // stays invisible, and only the returned result is checked.
            return bootloader.DownloadHexFile(fileName, UsbBootloader.PeregrineMemory.PIC_FLASH, new ProgressBar(), new TextBox());
        }

        [Fact]
        public void ScanShowsModelSerialNumberAndVersionOfInstrumentInApplicationMode()
        {
            // The version is sent with a trailing space, and the form is expected to show it
            // trimmed to "1.05".
            using (new Instrument("--model PIO-9216 --serial SN-4711 --swver \"1.05 \""))
            using (MainForm form = new MainForm())
            {
                Assert.Equal("PIO-9216", Find(form, "textBoxModel").Text);
                Assert.Equal("SN-4711", Find(form, "textBoxSerialNumber").Text);
                Assert.Equal("1.05", Find(form, "textBoxSwVer").Text);
                Assert.True(Find(form, "buttonUpdateInstrument").Enabled);
            }
        }

        [Fact]
        public void ScanFindsInstrumentInBootloaderModeAndReadsItsVersion()
        {
            // 16 and 4 are DLE and EOT, so the reply is read through its escapes.
            using (new Instrument("--bootloader --version 16.4"))
            using (MainForm form = new MainForm())
            {
                // In bootloader mode the application fields are not read, so all three show
                // "unknown".
                Assert.Equal("unknown", Find(form, "textBoxModel").Text);
                Assert.Equal("unknown", Find(form, "textBoxSerialNumber").Text);
                Assert.Equal("unknown", Find(form, "textBoxSwVer").Text);
                Assert.Equal("Connected to instrument, ready to update.", Find(form, "textBoxStatus").Text);
                Assert.True(Find(form, "buttonUpdateInstrument").Enabled);
                Assert.Equal("16.4", ReadBootloaderVersion());
                // A name that is not embedded is left to the runtime's own search.
                Assert.Throws<FileNotFoundException>(() => Assembly.Load("NoSuchAssembly"));
            }
        }

        [Fact]
        public void DownloadHexFileWritesTheSystemImageIntoTheInstrument()
        {
            // The instrument is kept in a variable so that the lines it prints after the download
            // can be checked.
            using (Instrument instrument = new Instrument("--bootloader"))
            using (new MainForm())
            {
                // An image that cannot be opened leaves the flash unerased.
                Assert.False(DownloadToSystemFlash(NotEmbeddedImage));
                Assert.True(DownloadToSystemFlash(SystemImage));
                Assert.Equal("erased system", instrument.ReadLine());
                Assert.Equal("received-system.hex: 37 records", instrument.ReadLine());
                using (StreamReader image = new StreamReader(typeof(MainForm).Assembly.GetManifestResourceStream(SystemImage)))
                {
                    // The received file must equal the embedded image text exactly, so every
                    // record must arrive unchanged and in order.
                    Assert.Equal(image.ReadToEnd(), File.ReadAllText("received-system.hex"));
                }
            }
        }

        [Fact]
        public void ScanOfAnInstrumentThatDoesNotAnswerEndsTheProgramAfterItsMessage()
        {
            // The program runs in its own mono process because this path ends the process.
            using (new Instrument("--silent"))
            using (Process program = Process.Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SwUpdateApp.exe") + "\""))
            {
                // Return presses OK on the message once it shows.
                for (int presses = 0; presses < 20 && program.WaitForExit(500) == false; presses++)
                    Process.Start("xdotool", "key Return").WaitForExit();
                Assert.Equal(255, program.ExitCode);    // -1, as an exit status here
            }
        }

        [Fact]
        public void ComPortsAreTheWorkingDevicesWithAComPortInTheirCaption()
        {
            Instrument.MoveToNewRunFolder();
            // Only the third row is both working and has a COM port in its caption. The second row
            // has a COM port but error code 22, and the first row has no COM port.
            File.WriteAllLines("Win32_PnPEntity.txt", new string[] {
                "Caption=USB Input Device\tConfigManagerErrorCode=0",
                "Caption=EVDAVIO PIO-9216 (COM9)\tConfigManagerErrorCode=22",
                "Caption=Communications Port (COM1)\tConfigManagerErrorCode=0" });

            COMPortInfo port = Assert.Single(COMPortInfo.GetCOMPortsInfo());
            Assert.Equal("COM1", port.Name);
            Assert.Equal("Communications Port (COM1)", port.Description);
        }

        [Fact]
        public void HexFileParserGivesEachRecordAsBytesUntilEof()
        {
            HexFileParser parser = new HexFileParser();
            byte[] data = new byte[100];
            bool eof;
            Assert.True(parser.OpenHexFile(SystemImage));
            Assert.Equal(37, parser.GetNumRecords());

            // A record of 16 data bytes is 21 bytes long.
            Assert.Equal(0, parser.GetNextHexRecord(ref data, 20, out eof));
            Assert.Equal(21, parser.GetNextHexRecord(ref data, 21, out eof));
            Assert.False(eof);
            Assert.Equal(new byte[] { 0x10, 0x10, 0x00, 0x00, 0x00, 0x01 }, data.Take(6));
            // data[20] is the first record's checksum byte.
            Assert.Equal(0x68, data[20]);

            // Reads the second through the 36th records, and their results are not checked.
            for (int record = 2; record < 37; record++)
                parser.GetNextHexRecord(ref data, 21, out eof);
            // The 37th record, 00 0000 01 FF, is the Intel HEX end-of-file record. eof becomes
            // true as that record is returned, not on the call after it.
            Assert.Equal(5, parser.GetNextHexRecord(ref data, 21, out eof));
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x01, 0xFF }, data.Take(5));
            Assert.True(eof);
            // Reading past the end returns 0, and eof stays true.
            Assert.Equal(0, parser.GetNextHexRecord(ref data, 21, out eof));
            Assert.True(eof);
        }

        [Fact]
        public void HexFileParserOpensNoNameThatIsNotEmbedded()
        {
            HexFileParser parser = new HexFileParser();
            byte[] data = new byte[100];
            bool eof;
            Assert.False(parser.OpenHexFile(NotEmbeddedImage));
            Assert.Equal(0, parser.GetNumRecords());
            // With no file open, the read returns 0 but eof is false, which tells this case apart
            // from the end of a file.
            Assert.Equal(0, parser.GetNextHexRecord(ref data, 21, out eof));
            Assert.False(eof);
        }
    }
}
