// Stand-in for the served setup program: the real one installs a new version. It writes
// ExpressCacheSetup.log beside itself, so that a person or a test sees that the program started it.
using System;
using System.IO;

public static class Setup
{
    public static void Main()
    {
        // The program starts it by a path joined with a backslash, which Mono's IOMAP alone maps.
        string log = Path.Combine(Path.GetDirectoryName(typeof(Setup).Assembly.Location.Replace('\\', '/')), "ExpressCacheSetup.log");
        File.WriteAllText(log, "Setup started " + DateTime.Now + Environment.NewLine);
        Console.WriteLine("Setup stand-in started: " + log);
    }
}
