/*
 * Installs a low-level keyboard hook through user32 and raises KeyDownHandler on key-down for the
 * arrow keys and C. Hook_Start creates the callback delegate, keeps it in a field and stores the
 * returned hook handle in keyHookStatus, which doubles as the installed flag. Hook_Clear unhooks
 * and resets the handle to 0. Calling Hook_Start while installed does nothing, and calling
 * Hook_Clear while not installed does nothing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ActiveXLibrary
{
    [System.ComponentModel.Description("消息钩子")]
    public class HookUtil
    {
        /// <summary>
        /// Holds the hook handle from SetWindowsHookEx. Zero means not installed, including after a
        /// failed install, so Hook_Start can be retried.
        /// </summary>
        private int keyHookStatus = 0;   //声明键盘钩子状态:0已卸载；1已加载;
        private const int WH_KEYBOARD_LL = 13;   //键盘
        private const int WM_KEYDOWN = 0x100;
        //声明键盘钩子事件类型.
        public event KeyEventHandler KeyDownHandler;
        public delegate int boardProc(int nCode, int wParam, IntPtr lParam);
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable. A delegate
        /// referenced only by a local could be garbage-collected while the hook still calls it.
        /// </summary>
        private boardProc KeyBoardHookProcedure;   //声明键盘钩子事件类型.
        /// <summary>
        /// Sequential layout lets Marshal.PtrToStructure copy the fields in order from lParam. Only
        /// vkCode is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class KeyHookStruct
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public int dwExtraInfo;
        }

        //钩子控件部分
        [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        internal static extern int SetWindowsHookEx(int idHook, boardProc lpfn, IntPtr hInstance, int threadId);
        //DLLIMPORT的功能使你能从一个.NET分类库中调用Windows API或其它本地的DLL函数.
        [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        internal static extern bool UnhookWindowsHookEx(int idHook);
        [DllImport("user32.dll", EntryPoint = "CallNextHookEx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
        internal static extern int CallNextHookEx(int idHook, int nCode, int wParam, IntPtr lParam);
        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetModuleHandle(string name);

        public void Hook_Start()
        {
            // 安装键盘钩子
            if (keyHookStatus == 0)
            {
                KeyBoardHookProcedure = new boardProc(KeyHookProc);

                // Passes the handle of the process's main module as hInstance. A threadId of 0
                // makes the low-level hook apply to all threads on the desktop.
                keyHookStatus = SetWindowsHookEx(WH_KEYBOARD_LL, KeyBoardHookProcedure, GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
            }
        }

        public void Hook_Clear()
        {
            if (keyHookStatus!=0)
            {
                UnhookWindowsHookEx(keyHookStatus);
                keyHookStatus=0;
            }
        }

        /// <summary>
        /// A negative nCode must be passed straight to CallNextHookEx, so lParam is read only when
        /// nCode &gt;= 0.
        /// </summary>
        private int KeyHookProc(int nCode, int wParam, IntPtr lParam)
        {
            //传递钩子消息
            if ((nCode >= 0))
            {
                //转换类型
                KeyHookStruct KeyDataFromHook = (KeyHookStruct)Marshal.PtrToStructure(lParam, typeof(KeyHookStruct));

                // 转换钩子返回的键值到.Net的Keys类型
                Keys key = (Keys)(KeyDataFromHook.vkCode);
                KeyEventArgs e = new KeyEventArgs(key);

                // Only the four arrow keys and C are handled here. Every other key falls through
                // to CallNextHookEx.
                switch (e.KeyCode)
                {
                    case Keys.Left:
                    case Keys.Up:
                    case Keys.Right:
                    case Keys.Down:
                    case Keys.C:
                        // For these keys both key-down and key-up return 0 without calling the
                        // next hook. The handler runs only on WM_KEYDOWN (0x100), so one press
                        // fires it once.
                        if (KeyDownHandler != null && wParam == WM_KEYDOWN)
                        {
                            KeyDownHandler(this, e);
                            return 0;
                        }
                        return 0;
                }
            }
            // 传递给下一个钩子回调
            return CallNextHookEx(keyHookStatus, nCode, wParam, lParam);
        }
    }
}
