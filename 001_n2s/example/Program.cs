using n2s.LogBase;
using System;

namespace n2s
{
    //
    //================================================================================================
    /// <summary>
    /// Loads the configuration from the file named by the first argument, or the defaults without
    /// one, and prints a few of the resulting settings. The log shows each value as it is read.
    /// </summary>
    class Program
    {
        //
        //============================================================================================
        static void Main(string[] args) {
            Logger logger = new Logger();
            N2SConfiguration config = (args.Length > 0) ? new N2SConfiguration(args[0], logger) : new N2SConfiguration(logger);

            Console.WriteLine("Local ports (TCP, AVR, State, Snake): {0}, {1}, {2}, {3}",
                config.LocalPort, config.LocalArduinoPort, config.LocalStatePort, config.SnakeServerPort);
            Console.WriteLine("Serial line: {0} baud, {1} data bits, parity {2}, stop bits {3}",
                config.SerialSpeed, config.SerialDataBits, config.SerialParity, config.SerialStopBits);
            Console.WriteLine("Beamer serial ports: {0}", String.Join(", ", config.BeamerSerialPorts));
            Console.WriteLine("Power ON commands: {0}", String.Join(", ", config.CmdsPOWERON));
        }
    }
} // namespace n2s
