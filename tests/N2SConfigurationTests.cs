/*
 * Builds N2SConfiguration from the defaults or from temporary files and checks both the resulting
 * settings and the log text. Logger writes straight to the console, so Create points Console.Out
 * and Console.Error at the StringWriters of the class while the constructor runs, and restores
 * them afterwards. Load writes the given lines to a temporary file, constructs the configuration
 * from it and deletes the file, so the file must be read before the constructor returns. xUnit
 * creates a new instance for each test, so the writers start empty in every test, though a test
 * that loads twice gets both logs appended.
 */
using n2s.LogBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Xunit;

namespace n2s.Tests
{
    //
    //================================================================================================
    /// <summary>
    /// Loads configurations as a caller does, with the log captured from the console. The tests of
    /// one class run one after another, so the console is theirs while they run.
    /// </summary>
    public class N2SConfigurationTests
    {
        private StringWriter output = new StringWriter();
        private StringWriter errors = new StringWriter();

        //
        //============================================================================================
        private N2SConfiguration Create(Func<Logger, N2SConfiguration> create) {
            TextWriter oldOutput = Console.Out;
            TextWriter oldErrors = Console.Error;
            Console.SetOut(output);
            Console.SetError(errors);
            // The finally restores the console even when the constructor throws, so that later
            // output does not land in the writers of this test.
            try {
                return (create(new Logger()));
            }
            finally {
                Console.SetOut(oldOutput);
                Console.SetError(oldErrors);
            }
        }

        //
        //============================================================================================
        private N2SConfiguration Load(params string[] lines) {
            // GetTempFileName creates an empty file with a unique name, and WriteAllLines then
            // replaces its content with one setting per line, the key first and then the value.
            string filename = Path.GetTempFileName();
            File.WriteAllLines(filename, lines);
            try {
                return (Create(logger => new N2SConfiguration(filename, logger)));
            }
            finally {
                File.Delete(filename);
            }
        }

        //
        //============================================================================================
        [Fact]
        public void DefaultsAreTheViewsonicSettings() {
            N2SConfiguration config = Create(logger => new N2SConfiguration(logger));

            // Logger adds no newline, so the "\n" here comes from the configuration itself.
            Assert.Equal("Setting the defaults for Viewsonic projectors.\n", output.ToString());
            Assert.Equal(30000, config.LocalPort);
            Assert.Equal(19200, config.SerialSpeed);
            Assert.Equal(Parity.None, config.SerialParity);
            Assert.Equal(StopBits.One, config.SerialStopBits);
            Assert.Equal(new List<string> { "PWR_ON" }, config.CmdsPOWERON);
            // By default InitCommands holds one empty string, unlike the empty list that a key
            // given without a value produces.
            Assert.Equal(new List<string> { "" }, config.InitCommands);
            Assert.NotNull(config.ViewsonicCMDs);
        }

        //
        //============================================================================================
        [Fact]
        public void FileOverridesWhatItNamesAndKeepsTheRest() {
            N2SConfiguration config = Load("LocalPort 31000", "CMDsPowerON PWR_ON BLANK_OFF");

            Assert.Equal(31000, config.LocalPort);
            Assert.Equal(new List<string> { "PWR_ON", "BLANK_OFF" }, config.CmdsPOWERON);
            // Settings the file does not name keep their default values, such as LocalStatePort
            // 30002 and the PWR_OFF command.
            Assert.Equal(30002, config.LocalStatePort);
            Assert.Equal(new List<string> { "PWR_OFF" }, config.CmdsPOWEROFF);
            // Each value read is logged on an indented "  + " line, and a completed load ends with
            // a blank line.
            Assert.Contains("  + Local TCP Port: 31000\n", output.ToString());
            Assert.EndsWith("Finished loading the configuration.\n\n", output.ToString());
            Assert.Equal("", errors.ToString());
        }

        //
        //============================================================================================
        [Fact]
        public void MissingFileLogsAnErrorAndKeepsTheDefaults() {
            // The directory of this path does not exist, so opening fails before any line is read
            // or logged.
            N2SConfiguration config = Create(logger => new N2SConfiguration("/nonexistent/n2s.cfg", logger));

            Assert.Contains("The file was not found", errors.ToString());
            Assert.DoesNotContain("Loading", output.ToString());
            Assert.Equal(30000, config.LocalPort);
            Assert.Equal(new List<string> { "PWR_ON" }, config.CmdsPOWERON);
        }

        //
        //============================================================================================
        [Fact]
        public void BadLineLogsAnErrorKeepsEarlierLinesAndStopsReading() {
            N2SConfiguration config = Load("LocalPort 31000", "SerialSpeed fast", "LocalStatePort 5");

            Assert.Contains("Error while reading the configuration file", errors.ToString());
            Assert.EndsWith("Finished loading the configuration.\n\n", output.ToString());
            Assert.Equal(31000, config.LocalPort);
            Assert.Equal(19200, config.SerialSpeed);
            Assert.Equal(30002, config.LocalStatePort);
        }

        //
        //============================================================================================
        [Fact]
        public void KeysThatDifferFromTheirPropertyFillTheRightOne() {
            // These keys differ from the names of the properties they fill: LocalAVRPort fills
            // LocalArduinoPort and CMDsKEYSTONEDec fills CmdsKEYSTONEHDEC, and the PIN is kept as
            // a string.
            N2SConfiguration config = Load("LocalAVRPort 31001", "LocalSnakePort 31003", "NetworkPIN 1234",
                                           "AVRSpeed 4800", "NetworkStreamTimeout 700",
                                           "CMDsKEYSTONEDec H-", "CMDsKEYSTONEVDec V-");

            Assert.Equal(31001, config.LocalArduinoPort);
            Assert.Equal(31003, config.SnakeServerPort);
            Assert.Equal("1234", config.Pin);
            Assert.Equal(4800, config.AVRPortSpeed);
            Assert.Equal(700, config.StreamTimeout);
            Assert.Equal(new List<string> { "H-" }, config.CmdsKEYSTONEHDEC);
            Assert.Equal(new List<string> { "V-" }, config.CmdsKEYSTONEVDEC);
        }

        //
        //============================================================================================
        [Fact]
        public void ListLineReplacesTheWholeListAndSkipsEmptyTokens() {
            // The second BeamerSerialPorts line replaces COM1 instead of adding to it. "COM3,
            // COM4" splits into two names with the comma and space dropped, and a key with no
            // value yields an empty list.
            N2SConfiguration config = Load("BeamerSerialPorts COM1", "BeamerSerialPorts COM3, COM4", "InitializationCommands");

            Assert.Equal(new List<string> { "COM3", "COM4" }, config.BeamerSerialPorts);
            // A list is logged as its count and then as its entries joined with ", ".
            Assert.Contains("  + Number of Beamer Interfaces (RS232): 2\n  + Beamer Interfaces (RS232): COM3, COM4\n", output.ToString());
            Assert.Empty(config.InitCommands);
        }

        //
        //============================================================================================
        [Fact]
        public void ParityAndStopBitWordsIgnoreCaseAndUnknownWordsKeepTheOldValue() {
            // Words are matched without regard to case, so EVEN and two are accepted.
            N2SConfiguration config = Load("SerialParity EVEN", "SerialStopBits two");
            Assert.Equal(Parity.Even, config.SerialParity);
            Assert.Equal(StopBits.Two, config.SerialStopBits);

            // This is a fresh load, so the defaults None and One remain once the unknown words are
            // ignored.
            config = Load("SerialParity sideways", "SerialStopBits three");
            Assert.Equal(Parity.None, config.SerialParity);
            Assert.Equal(StopBits.One, config.SerialStopBits);
        }

        //
        //============================================================================================
        [Fact]
        public void AVRCommunicationMethodTwoMakesTheAVRPortsDynamic() {
            N2SConfiguration config = Load("AVRPorts /dev/ttyUSB0");
            Assert.Empty(config.DynamicAVRPorts);

            // With method 2 given before AVRPorts, DynamicAVRPorts is the same list object as
            // AVRPorts and not a copy; without that line the dynamic list stays empty.
            config = Load("AVRCommunicationMethod 2", "AVRPorts /dev/ttyUSB0");
            Assert.Same(config.AVRPorts, config.DynamicAVRPorts);
            Assert.Equal(new List<string> { "/dev/ttyUSB0" }, config.DynamicAVRPorts);
        }
    }
} // namespace n2s.Tests
