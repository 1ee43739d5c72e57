/*
 * Appends one tab-separated line of time, function name and message to a text file, creating the
 * folder if needed.
 */
using System;
using System.IO;

namespace LoggingErrorMessage
{
    public class LoggingErrorMessage
    {
        public static void WriteErrorLog(string path, string fileName, string functionName, string message)
        {
            Directory.CreateDirectory(path);
            // The extension is forced to .txt, so "Stock.log" becomes Stock.txt.
            File.AppendAllText(Path.Combine(path, Path.ChangeExtension(fileName, ".txt")),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + functionName + "\t" + message + Environment.NewLine);
        }
    }
}
