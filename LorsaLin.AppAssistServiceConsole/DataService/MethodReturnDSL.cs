/*
 * Writes an operation's result lines to a named file in the service console's info directory,
 * replacing any earlier content; the string overload writes a single line.
 */
using LorsaLin.AppAssistShared;
using System.Collections.Generic;
using System.IO;

namespace LorsaLin.AppAssistServiceConsole
{
    internal class MethodReturnDSL
    {
        public static void LogServiceOperationReturn(string fileName, List<string> lines)
        {
            var infoPath = ServiceDirectoriesDSL.Instance.ServiceConsoleInfoPath;
            using StreamWriter file = new StreamWriter(Path.Combine(infoPath, fileName?.Trim()), false);
            // The file is already created or truncated at this point, so a null or empty list
            // leaves an empty file behind.
            if (lines != null && lines.Count > 0)
            {
                foreach (string line in lines)
                {
                    file.WriteLine(line);
                }
            }
        }

        public static void LogServiceOperationReturn(string fileName, string result)
        {
            var lines = new List<string>() { result };
            LogServiceOperationReturn(fileName, lines);
        }
    }
}
