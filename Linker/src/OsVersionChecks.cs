/*
 * Compares Environment.OSVersion against minimum NT versions. SendMessage is only declared here as
 * a user32 import.
 */
using System;
using System.Runtime.InteropServices;

sealed class OsVersionChecks
{
    [DllImport("user32.dll")]
    public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

    public static bool IsWindowsXpOrLater()
    {
        OperatingSystem osInfo = Environment.OSVersion;
        // Major 5 counts from minor 1 (XP) on, so 5.0 is rejected and 5.2, 6 and above pass.
        return osInfo.Platform == PlatformID.Win32NT &&
               (osInfo.Version.Major > 5 || (osInfo.Version.Major == 5 && osInfo.Version.Minor >= 1));
    }
    public static bool IsWindowsVistaOrLater()
    {
        OperatingSystem osInfo = Environment.OSVersion;
        // Passes for major version 6 and above, such as 6.0 and 10.0, and fails for 5.x.
        return osInfo.Platform == PlatformID.Win32NT &&
               !(osInfo.Version.Major < 6);
    }
}
