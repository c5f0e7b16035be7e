/*
 * Turns a borderless, topmost form into a shell application bar docked to the top of the primary
 * monitor, so the shell keeps that strip of screen free. RegisterBar switches registration on and
 * off. While registered, a one-second timer collapses the bar to a thin strip, or expands it when
 * the mouse is over it, but only when _AlwaysOnTop is false. UpdateBar negotiates the strip with
 * the shell, moves and locks the window, and calls the ShowMinBar or ShowNormalBar hooks for
 * subclasses. WndProc blocks show, activation, move and minimize handling, and re-runs UpdateBar
 * when the shell reports a position change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using SYNETOR.CBT.Core.ClientBiz.Utils;
namespace SYNETOR.CBT.Core.ClientBiz.UI
{
    public class ApplicationBar : Form
    {
        /// <summary>
        /// Created each time RegisterBar registers the bar, and stopped when it unregisters.
        /// </summary>
        Timer timer;
        /// <summary>
        /// Flipped by every RegisterBar call, which therefore alternates between registering and
        /// removing the bar.
        /// </summary>
        bool fBarRegistered;
        /// <summary>
        /// Message id that the shell uses for notifications to this window; WndProc compares
        /// incoming messages against it.
        /// </summary>
        int uCallBack;

        #region Contants

        #region MSDN


        #region uEdge (ABE_*)
        /// <summary>
        /// Values for APPBARDATA.uEdge; only ABE_TOP is used, so the bar always docks at the top.
        /// </summary>
        private enum ABEdge
        {
            ABE_LEFT = 0,
            ABE_TOP = 1,
            ABE_RIGHT = 2,
            ABE_BOTTOM = 3
        }
        #endregion // uEdge (ABE_*)



        #region dwMessage (ABM_*)


        /// <summary>
        /// dwMessage (ABM_*)
        /// </summary>
        public enum ABMsg
        {
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_NEW = 0,
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_REMOVE = 1,
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_QUERYPOS = 2,
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_SETPOS = 3,
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_GETSTATE = 4,
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_GETTASKBARPOS = 5,
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_ACTIVATE = 6,
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_GETAUTOHIDEBAR = 7,
            /// <summary>
            /// dwMessage (ABM_*)
            /// </summary>
            ABM_SETAUTOHIDEBAR = 8,
            /// <summary>
            /// ABM_WINDOWPOSCHANGED "Not yet implemented!" -- MSDN
            /// </summary>
            ABM_WINDOWPOSCHANGED = 9,
            /// <summary>
            /// undoc, SetSystemParameters(SPI_SETWORKAREA, ...)
            /// </summary>
            ABM_SETSTATE = 10
        }
        #endregion // dwMessage (ABM_*)

        #region NotifyCode (ABN_*)
        private enum ABNotify
        {
            ABN_STATECHANGE = 0,
            ABN_POSCHANGED = 1,
            ABN_FULLSCREENAPP = 2,
            ABN_WINDOWARRANGE = 3
        }
        #endregion // NotifyCode (ABN_*)
        #endregion // MSDN


        #region SWP_*
        /// <summary>
        /// Flags for SetWindowPos; UpdateBar passes only SWP_SHOWWINDOW.
        /// </summary>
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_NOZORDER = 0x0040;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int SWP_SHOWWINDOW = 0x0040;
        public const int SWP_HIDEWINDOW = 0x0080;
        #endregion


        #region HWND_*
        /// <summary>
        /// Only HWND_TOPMOST is used, cast to IntPtr, to keep the bar above normal windows.
        /// </summary>
        public const int HWND_TOP = 0;
        public const int HWND_BOTTOM = 1;
        public const int HWND_TOPMOST = -1;
        public const int HWND_NOTOPMOST = -2;
        #endregion

        #region WM_*
        // system commands
        public const int WM_SYSCOMMAND = 0x0112;
        #endregion
        //WM_SHOWWINDOW -- undocumented
        //Parameter       Action
        //---------       ------
        //WS_SHOW           Show window
        //0                 Won't show the window



        #region APPBARDATA
        public struct APPBARDATA
        {
            /// <summary>
            /// Must hold Marshal.SizeOf of the struct before every SHAppBarMessage call. The field
            /// order is the marshalled layout, so fields must not be reordered.
            /// </summary>
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public int lParam;
        }
        #endregion // APPBARDATA


        #region RECT
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        #endregion // RECT

        #region PInvoke Declarations
        /// <summary>
        /// Passed by ref because the shell writes an adjusted rc back for ABM_QUERYPOS and
        /// ABM_SETPOS.
        /// </summary>
        [DllImport("SHELL32", CallingConvention = CallingConvention.StdCall)]
        public static extern uint SHAppBarMessage(int dwMessage, ref APPBARDATA pData);
        #endregion // PInvoke Declarations

        #endregion // Contants



        #region Registration, Resizing, Position Changed
        /// <summary>
        /// Registers the given handle as a bar, then negotiates and applies a zero-height strip
        /// across the full width at the top, then unregisters it. The shell's reserved area for
        /// that handle thus ends up zero high before removal.
        /// </summary>
        public static void ClearBar(IntPtr hWnd)
        {
            APPBARDATA abd = new APPBARDATA();
            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = hWnd;
            SHAppBarMessage((int)ABMsg.ABM_NEW, ref abd);
            abd.uEdge = (int)ABEdge.ABE_TOP;
            abd.rc.left = 0;
            abd.rc.right = SystemInformation.PrimaryMonitorSize.Width;
            abd.rc.top = 0;
            abd.rc.bottom = 0;
            SHAppBarMessage((int)ABMsg.ABM_QUERYPOS, ref abd);
            SHAppBarMessage((int)ABMsg.ABM_SETPOS, ref abd);
            SHAppBarMessage((int)ABMsg.ABM_REMOVE, ref abd);

        }

        public void RegisterBar()
        {
            APPBARDATA abd = new APPBARDATA();
            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = Handle;

            if (!fBarRegistered)
            {
                // RegisterWindowMessage returns the same id for the same string within a session,
                // so re-registering reuses the id.
                uCallBack = APIClassUser32.RegisterWindowMessage("AppBarMessage");
                abd.uCallbackMessage = uCallBack;
                SHAppBarMessage(
                    (int)ABMsg.ABM_NEW,
                    ref abd);

                fBarRegistered = true;
                // Reserves the strip and positions the window right after registration, before the
                // first timer tick.
                UpdateBar();
                timer = new Timer();
                timer.Interval = 1000;
                timer.Tick += (s, e) =>
                {
                    if (_AlwaysOnTop == false)
                    {
                        // Compares the mouse with the client area in screen coordinates. UpdateBar
                        // runs only when the hover state changes, so the shell is not re-asked
                        // every second.
                        var bShow = RectangleToScreen(ClientRectangle).Contains(Control.MousePosition);
                        if (bShow != _Show)
                        {
                            _Show = bShow;
                            UpdateBar();
                        }
                    }
                };
                timer.Start();
            }
            else
            {
                SHAppBarMessage((int)ABMsg.ABM_REMOVE, ref abd);
                fBarRegistered = false;
                timer?.Stop();
            }
        }

        /// <summary>
        /// With _Height 40 and _MinHeight 3, the shell is first asked for rows 0 to 40 and may move
        /// the top. The reserved strip is then 40 high when always on top, else 3. The window is 3
        /// high only when auto-hiding and not hovered. When hovered, it is 40 high over a 3-pixel
        /// reservation, so it overlaps desktop content.
        /// </summary>
        public void UpdateBar()
        {
            APPBARDATA abd = new APPBARDATA();
            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = Handle;
            abd.uEdge = (int)ABEdge.ABE_TOP;

            abd.rc.left = 0;
            abd.rc.right = SystemInformation.PrimaryMonitorSize.Width;
            abd.rc.top = 0;

            abd.rc.bottom = _Height;
            SHAppBarMessage((int)ABMsg.ABM_QUERYPOS, ref abd);
            // Recomputed after the query because the shell may have shifted rc; keeping the
            // shell's top keeps the bar where it allowed.
            abd.rc.bottom = abd.rc.top + (_AlwaysOnTop ? _Height : _MinHeight);
            SHAppBarMessage((int)ABMsg.ABM_SETPOS, ref abd);

            var width = abd.rc.right - abd.rc.left;
            var height = _AlwaysOnTop == false && _Show == false ? _MinHeight : _Height;
            APIClassUser32.SetWindowPos(abd.hWnd, (IntPtr)HWND_TOPMOST, abd.rc.left,
                  abd.rc.top, width, height,
                  SWP_SHOWWINDOW);

            // Setting equal minimum and maximum sizes stops the user or the layout from resizing
            // the form.
            MaximumSize = MinimumSize = new Size(width, height);
            if (_AlwaysOnTop == false && _Show == false)
            {
                ShowMinBar();
            }
            else
            {
                ShowNormalBar();
            }
        }

        /// <summary>
        /// Hooks for subclasses to change content between the full and the collapsed bar; the base
        /// does nothing.
        /// </summary>
        protected virtual void ShowNormalBar()
        {
        }

        protected virtual void ShowMinBar()
        {
        }

        #endregion // Registration, Resizing, Position Changed


        #region Windows Messages Modification
        /// <summary>
        /// modifes window styles to get rid of caption
        /// </summary>
        protected override CreateParams CreateParams
        {
            // WS_EX_TOOLWINDOW also keeps the window out of the Alt+Tab list.
            get
            {
                CreateParams cpCreateParams = base.CreateParams;
                cpCreateParams.Style &= ~0x00C00000; // WS_CAPTION
                cpCreateParams.Style &= ~0x00800000; // WS_BORDER
                const int WS_EX_TOPMOST = 0x00000008; // WS_EX_TOPMOST
                const int WS_EX_TOOLWINDOW = 0x00000080; // WS_EX_TOOLWINDOW
                cpCreateParams.ExStyle |= WS_EX_TOOLWINDOW | WS_EX_TOPMOST;// bar window stays on top and out of the taskbar.
                return cpCreateParams;
            }
        }

        /// <summary>
        /// intercept WM_SHOWWINDOW, WM_ACTIVATEAPP, WM_WINDOWPOSCHANGING
        /// and move/size system commands
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // Returning without base.WndProc drops these messages entirely, so WinForms never
            // handles them.
            if (m.Msg == 0x0018)
            {
                //WM_SHOWWINDOW
                //undocumented! wParam:1 -- show window command sent
                //                      0 -- won't show window
                return;
            }
            else if (m.Msg == 0x001C)
            {
                //WM_ACTIVATEAPP
                //undocumented! "Sent to all windows... when a task has changed"
                return;
            }
            else if (m.Msg == 0x0046)
            {
                //WM_WINDOWPOSCHANGING
                //"Better to intercept WM_WINDOWPOSCHANGED"
                //handled by UpdateBar()
                return;
            }
            else if (m.Msg == WM_SYSCOMMAND)
            {
                switch ((int)m.WParam)
                {
                    case 0xF010: // SC_MOVE 
                    case 0xF012: // SC_MOVE (caption drag) 
                    case 0xF020: // SC_MINIMIZE 
                    case 0xF032: // SC_MAXIMIZE (caption double click) 
                    case 0xF122: // SC_RESTORE (caption double click) 
                        // Returning here without calling base cancels the command, so the user
                        // cannot move, minimize, maximize or restore the bar. Other system
                        // commands reach the base handler.
                        m.WParam = IntPtr.Zero;
                        return;
                    default:
                        break;
                }
            }

            // The shell passes its notify code in WParam. Only ABN_POSCHANGED, sent when the
            // taskbar or another bar changes, triggers a new UpdateBar.
            if (m.Msg == uCallBack)//Super Interesting! -- This may be a customized event of "ABN_POSCHANGED"
            {
                int nEvent = m.WParam.ToInt32();
                if (nEvent == (int)ABNotify.ABN_POSCHANGED)
                {
                    UpdateBar();
                }
            }
            base.WndProc(ref m);
        }
        #endregion // Windows Messages Modification
        /// <summary>
        /// When true the bar stays at full height and the timer ignores the mouse; when false it
        /// auto-collapses.
        /// </summary>
        public bool _AlwaysOnTop = true;
        /// <summary>
        /// Current expanded state in auto-collapse mode, updated by the timer.
        /// </summary>
        public bool _Show = true;
        /// <summary>
        /// Heights in pixels for the expanded bar and the collapsed strip.
        /// </summary>
        private int _Height = 40;
        private int _MinHeight = 3;
    }
}
