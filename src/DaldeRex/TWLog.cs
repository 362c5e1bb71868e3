using System;
using System.IO;

namespace DaldeRex
{
    /// <summary>
    /// The engine's log: each message is appended as one line (time, level, message) to
    /// TSScanEngine.log in the profile folder.
    /// </summary>
    internal class TWLog
    {
        public static readonly TWLog Instance = new TWLog();

        public void Debug(string message, LogLevel level, bool writeToFile)
        {
            if (writeToFile)
            {
                File.AppendAllText(TwainConsoleDemo.Functions.profilelocation("TSScanEngine.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + Environment.NewLine);
            }
        }
    }
}
