// Stand-in for the phone's permissions plug-in: it holds what the host sets (granted or not, may
// the app ask again, how the user answers a request).
using System;
using System.Collections.Generic;

public enum AndroidPermission { ACCESS_FINE_LOCATION, WRITE_EXTERNAL_STORAGE }

public static class UniAndroidPermission
{
    public static readonly HashSet<AndroidPermission> granted = new HashSet<AndroidPermission>();
    public static bool canAskAgain = true;
    public static bool userAllows = true;

    public static bool isPermitted(AndroidPermission permission) => granted.Contains(permission);

    public static bool shouldShowRequest(AndroidPermission permission) => canAskAgain;

    public static void openSettings()
    {
        Console.WriteLine("phone: the app's settings page is open");
    }

    public static void RequestPremission(AndroidPermission permission, Action onAllow, Action onDeny)
    {
        if (userAllows)
        {
            granted.Add(permission);
            onAllow();
        }
        else
        {
            onDeny();
        }
    }
}
