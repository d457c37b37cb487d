// The host's start: launches the app, then reads typed lines (see README) until quit or the end of
// the input, which closes the app as a user would.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // The phone's clock runs on while the app is closed, and the simulated frames may have run
        // it ahead of the wall clock: it never goes back.
        string clockFile = Path.Combine(Application.persistentDataPath, "deviceClock.txt");
        if (File.Exists(clockFile) && DateTime.Parse(File.ReadAllText(clockFile)) > Engine.clock)
        {
            Engine.clock = DateTime.Parse(File.ReadAllText(clockFile));
        }
        host phone = new host();
        string line;
        while (!Engine.quitting && (line = Console.ReadLine()) != null)
        {
            Console.Write(phone.command(line));
        }
        if (!Engine.quitting)
        {
            Application.Quit();
        }
        File.WriteAllText(clockFile, Engine.clock.ToString("o"));
    }
}
