using System;
using System.Runtime.InteropServices;

namespace SYNETOR.CBT.Core.ClientBiz.Utils
{
    /// <summary>
    /// user32的API声明
    /// </summary>
    public static class APIClassUser32
    {
        /// <summary>
        /// Unicode binds RegisterWindowMessageW; the same string returns the same message id in
        /// every process.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string msg);

        [DllImport("user32")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);
    }
}
