using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads and writes the replay tapes' text files, one entry a line. A missing file throws from
/// LoadLinesFromFile; WriteLinesToFile replaces what the file held.
/// </summary>
public static class FileUtils
{
    public static string[] LoadLinesFromFile(string fileName)
    {
        return File.ReadAllLines(fileName);
    }

    public static void WriteLinesToFile(List<string> lines, string fileName)
    {
        File.WriteAllLines(fileName, lines.ToArray());
    }
}
