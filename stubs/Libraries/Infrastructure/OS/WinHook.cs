// Stands in for the SYNETOR.Infrastructure.OS keyboard hook (WinHookFactory, WinHookBase, KeyboardHookStruct, WinKeyboard): an IMessageFilter on this program's own key messages.
using System.Windows.Forms;

namespace SYNETOR.Infrastructure.OS
{
    public delegate void WinHookEventHandler(object sender, WinHookEventArgs e);

    /// <summary>
    /// 钩子消息；CallNext置为false时吞掉该按键
    /// </summary>
    public class WinHookEventArgs : System.EventArgs
    {
        public WinHookEventArgs(Message winMsg)
        {
            WinMsg = winMsg;
            CallNext = true;
        }

        public Message WinMsg { get; private set; }
        public bool CallNext { get; set; }
    }

    /// <summary>
    /// 钩子工厂
    /// </summary>
    public static class WinHookFactory
    {
        /// <summary>
        /// 系统键盘钩子（本程序窗口的按键消息）
        /// </summary>
        public static WinHookBase MakeWinSysHook()
        {
            return new WinHookBase();
        }
    }

    /// <summary>
    /// 键盘钩子：有订阅者时作为消息筛选器装在本程序的消息循环上，每个按键消息触发KeyboardEvent
    /// </summary>
    public class WinHookBase : IMessageFilter
    {
        private readonly object _sync = new object();
        private WinHookEventHandler _keyboardEvent;
        private bool _installed;

        internal WinHookBase()
        {
        }

        public event WinHookEventHandler KeyboardEvent
        {
            add
            {
                lock (_sync)
                {
                    _keyboardEvent += value;
                    if (!_installed)
                    {
                        Application.AddMessageFilter(this);
                        _installed = true;
                    }
                }
            }
            remove
            {
                lock (_sync)
                    _keyboardEvent -= value;
            }
        }

        /// <summary>
        /// 卸载钩子，再次订阅时重新安装
        /// </summary>
        public void UninstallKeyboardHook()
        {
            lock (_sync)
            {
                if (_installed)
                    Application.RemoveMessageFilter(this);
                _installed = false;
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            var handler = _keyboardEvent;
            if (handler == null || m.Msg < KeyboardHookStruct.WM_KEYDOWN || m.Msg > KeyboardHookStruct.WM_SYSKEYUP || m.Msg == 0x0102 || m.Msg == 0x0103)
                return false;
            var e = new WinHookEventArgs(m);
            handler(this, e);
            return !e.CallNext;
        }
    }

    /// <summary>
    /// 按键信息（同KBDLLHOOKSTRUCT）：flags含LLKHF_ALTDOWN(0x20)、LLKHF_UP(0x80)
    /// </summary>
    public struct KeyboardHookStruct
    {
        internal const int WM_KEYDOWN = 0x0100, WM_SYSKEYDOWN = 0x0104, WM_SYSKEYUP = 0x0105;
        public const int LLKHF_ALTDOWN = 0x20, LLKHF_UP = 0x80;

        public int vkCode;
        public int scanCode;
        public int flags;
        /// <summary>
        /// 按下的Ctrl、Shift、Alt
        /// </summary>
        public Keys modifiers;

        /// <summary>
        /// 从按键消息解码；Alt由WM_SYSKEY*的lParam第29位或当前修饰键判断
        /// </summary>
        public static KeyboardHookStruct MakeFromWinMsg(Message msg)
        {
            long lParam = msg.LParam.ToInt64();
            var modifiers = Control.ModifierKeys;
            if ((msg.Msg == WM_SYSKEYDOWN || msg.Msg == WM_SYSKEYUP) && (lParam & 0x20000000) != 0)
                modifiers |= Keys.Alt;
            return new KeyboardHookStruct
            {
                vkCode = (int)msg.WParam.ToInt64() & 0xFF,
                scanCode = (int)(lParam >> 16) & 0xFF,
                flags = ((modifiers & Keys.Alt) != 0 ? LLKHF_ALTDOWN : 0) | ((msg.Msg & 1) != 0 ? LLKHF_UP : 0),
                modifiers = modifiers
            };
        }

        public bool IsKeyDown { get { return (flags & LLKHF_UP) == 0; } }
        public bool IsAltDown { get { return (flags & LLKHF_ALTDOWN) != 0; } }
        public Keys Key { get { return (Keys)vkCode; } }
    }

    /// <summary>
    /// 组合键判断
    /// </summary>
    public static class WinKeyboard
    {
        public static bool Is_Alt_F4(KeyboardHookStruct ks)
        {
            return ks.IsKeyDown && ks.IsAltDown && ks.Key == Keys.F4;
        }

        public static bool Is_Alt_F9(KeyboardHookStruct ks)
        {
            return ks.IsKeyDown && ks.IsAltDown && ks.Key == Keys.F9;
        }

        public static bool Is_Alt_F10(KeyboardHookStruct ks)
        {
            return ks.IsKeyDown && ks.IsAltDown && ks.Key == Keys.F10;
        }

        /// <summary>
        /// 考试中屏蔽的按键：Win键、菜单键，Alt+Tab/Esc/F4/空格，Ctrl+Esc
        /// </summary>
        public static bool IsShielded(KeyboardHookStruct ks)
        {
            switch (ks.Key)
            {
                case Keys.LWin:
                case Keys.RWin:
                case Keys.Apps:
                    return true;
                case Keys.Tab:
                case Keys.F4:
                case Keys.Space:
                    return ks.IsAltDown;
                case Keys.Escape:
                    return ks.IsAltDown || (ks.modifiers & Keys.Control) != 0;
                default:
                    return false;
            }
        }
    }
}
