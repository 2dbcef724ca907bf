/*
 * Declares WindowInfo, a value type holding a native window handle together with that window's
 * name and class name.
 */
using System;
using System.Runtime.InteropServices; // for marshalling stuff
using System.Threading; // for keeping calls to wait and change form


namespace TaobaoHelper
{
    // window information structure
    public struct WindowInfo
    {
        public System.IntPtr hWnd; // window handle
        public string szWindowName; // window name
        public string szClassName; // window class name
    };
}
