// A small replacement for the outside library MouseKeyboardLibrary, which no package registry
// serves: only the members that MHook calls, over Windows' global low-level mouse hook.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MouseKeyboardLibrary
{
    /// <summary>
    /// Raises MouseDown and MouseUp for every press and release of a mouse button anywhere on the
    /// desktop, with the point in screen coordinates, while started.
    /// </summary>
    public class MouseHook
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_RBUTTONDOWN = 0x204;
        private const int WM_RBUTTONUP = 0x205;
        private const int WM_MBUTTONDOWN = 0x207;
        private const int WM_MBUTTONUP = 0x208;

        private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The low-level mouse event that the hook procedure is handed; X and Y are its point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public int X;
            public int Y;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        // Held in a field so that the delegate that native code calls is not collected.
        private LowLevelMouseProc _hookProc;
        private IntPtr _hookHandle;

        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;

        /// <summary>
        /// 安装全局鼠标钩子
        /// </summary>
        public void Start()
        {
            _hookProc = HookProc;
            _hookHandle = SetWindowsHookEx(WH_MOUSE_LL, _hookProc, IntPtr.Zero, 0);
        }

        /// <summary>
        /// 卸载全局鼠标钩子
        /// </summary>
        public void Stop()
        {
            UnhookWindowsHookEx(_hookHandle);
        }

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var info = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
                switch ((int)wParam)
                {
                    case WM_LBUTTONDOWN: Raise(MouseDown, MouseButtons.Left, info); break;
                    case WM_LBUTTONUP: Raise(MouseUp, MouseButtons.Left, info); break;
                    case WM_RBUTTONDOWN: Raise(MouseDown, MouseButtons.Right, info); break;
                    case WM_RBUTTONUP: Raise(MouseUp, MouseButtons.Right, info); break;
                    case WM_MBUTTONDOWN: Raise(MouseDown, MouseButtons.Middle, info); break;
                    case WM_MBUTTONUP: Raise(MouseUp, MouseButtons.Middle, info); break;
                }
            }
            return CallNextHookEx(_hookHandle, nCode, wParam, lParam);
        }

        private void Raise(MouseEventHandler handler, MouseButtons button, MSLLHOOKSTRUCT info)
        {
            handler?.Invoke(this, new MouseEventArgs(button, 1, info.X, info.Y, 0));
        }
    }
}
