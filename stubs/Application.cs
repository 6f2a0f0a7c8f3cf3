// Stand-in for the packaged desktop application, which is not in this repository.
// Prints its working directory and the files in it, then exits with the code in STUB_EXIT_CODE (0 when unset).
using System;
using System.IO;

internal static class Application
{
    private static int Main()
    {
        Console.WriteLine(Environment.CurrentDirectory);
        foreach (string file in Directory.GetFiles(Environment.CurrentDirectory))
        {
            Console.WriteLine(Path.GetFileName(file));
        }

        string exitCode = Environment.GetEnvironmentVariable("STUB_EXIT_CODE");
        return string.IsNullOrEmpty(exitCode) ? 0 : int.Parse(exitCode);
    }
}
