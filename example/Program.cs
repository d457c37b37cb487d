// The host's start: launches the app, then reads typed lines (see README) until quit or the end of
// the input, which closes the app as a user would.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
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
    }
}
