/*
 * P/Invoke declarations for drawing onto a layered window. The usual Win32 order is a screen DC
 * from GetDC, a memory DC from CreateCompatibleDC with a bitmap chosen by SelectObject, then
 * UpdateLayeredWindow. After that, select the old object back, then DeleteObject, DeleteDC and
 * ReleaseDC.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

/// <summary>
/// Win32 functions used for drawing layered windows
/// </summary>
internal sealed class NativeMethods
{
    /// <summary>
    /// SetLastError lets callers read the failure code with Marshal.GetLastWin32Error after a false
    /// return.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "UpdateLayeredWindow", ExactSpelling = true, SetLastError = true)]
    public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BlendFunction pblend, int dwFlags);

    [DllImport("user32.dll", EntryPoint = "GetDC", ExactSpelling = true, SetLastError = true)]
    public static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC", ExactSpelling = true, SetLastError = true)]
    public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

    [DllImport("user32.dll", EntryPoint = "ReleaseDC", ExactSpelling = true)]
    public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

    [DllImport("gdi32.dll", EntryPoint = "DeleteDC", ExactSpelling = true, SetLastError = true)]
    public static extern bool DeleteDC(IntPtr hdc);

    [DllImport("gdi32.dll", EntryPoint = "SelectObject", ExactSpelling = true)]
    public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

    [DllImport("gdi32.dll", EntryPoint = "DeleteObject", ExactSpelling = true, SetLastError = true)]
    public static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Pack = 1 and sequential layout keep these four bytes in the order Win32 BLENDFUNCTION
    /// expects, so the fields must not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BlendFunction
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
