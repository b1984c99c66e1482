using System;

namespace n2s.LogBase
{
    //
    //================================================================================================
    /// <summary>
    /// Writes the log text to the console exactly as given. No newline is added, because the callers
    /// end their own lines and write list values piece by piece.
    /// </summary>
    public class Logger
    {
        //
        //============================================================================================
        public Logger() {
        }

        //
        //============================================================================================
        public void Info(string text) {
            Console.Out.Write(text);
        }

        //
        //============================================================================================
        public void Error(string text) {
            Console.Error.Write(text);
        }
    }
} // namespace n2s.LogBase
