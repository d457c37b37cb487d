// Stand-in for the phone's local notifications: records and prints what is scheduled and cancelled.
using System.Collections.Generic;

public static class LocalNotification
{
    public static readonly List<string> scheduled = new List<string>();

    public static void schedule(string text, int seconds, int id, string title, string message)
    {
        string notice = "#" + id + " in " + seconds + " s: " + title + " / " + message + " / " + text;
        scheduled.Add(notice);
        System.Console.WriteLine("notification scheduled " + notice);
    }

    public static void cancelAll()
    {
        scheduled.Clear();
        System.Console.WriteLine("notifications cancelled");
    }
}
