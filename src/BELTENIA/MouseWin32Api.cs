using System;
using System.Runtime.InteropServices;

namespace BELTENIA
{
    public partial class MouseWin32Api
    {
        #region  常量定义
        /// <summary>
        /// Low-level mouse hook id, global to the desktop like the keyboard one.
        /// </summary>
        public const int WH_MOUSE_LL = 14;
        public const int WM_MOUSEMOVE = 0X200;
        public const int WM_LBUTTONDOWN = 0X201;
        public const int WM_RBUTTONDOWN = 0X204;

        #endregion


        #region  DLL 导入
        /// <summary>
        /// As with the keyboard hook, the delegate must stay referenced while hooked.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, DelMouseHookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, Int32 wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Returns milliseconds; 500 gives the 375 ms window used with the 0.75 factor in
        /// EventHandlerFun.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetDoubleClickTime();

        #endregion

        #region  API结构

        /// <summary>
        /// Two 32-bit ints, the layout of a Win32 POINT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class PointStruct
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Fields are read in declaration order, so they must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MouseHookStruct
        {
            public PointStruct pt;
            public int hwnd;
            public int wHitTestCode;
            public int dwExtraInfo;
        }
        #endregion
    }
}
