using System;
using System.Runtime.InteropServices;

namespace BELTENIA
{
    public partial class KeyboardWin32Api
    {
        #region  常量定义
        public const int WM_KEYDOWN = 0X100;
        public const int WM_KEYUP = 0X101;
        public const int WM_SYSKEYDOWN = 0X104;
        public const int WM_SYSKEYUP = 0X105;
        /// <summary>
        /// Low-level keyboard hook id; its callback runs on the installing thread for keys typed in
        /// any application.
        /// </summary>
        public const int WH_KEYBOARD_LL = 13;   //键盘 

        #endregion


        #region  DLL 导入
        /// <summary>
        /// The delegate passed as lpfn must stay referenced while the hook is installed, or the
        /// collector can free it while Windows still calls it. A return of 0 means no hook was set.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(int idHook, DelKeyboardHookProc lpfn, IntPtr hInstance, int threadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        /// <summary>
        /// Passes the event on so later hooks in the chain still receive the key.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(int idHook, int nCode, Int32 wParam, IntPtr lParam);

        /// <summary>
        /// lpbKeyState is the 256-byte array filled by GetKeyboardState; the result is the count of
        /// characters written, 0, 1 or 2.
        /// </summary>
        [DllImport("user32")]
        public static extern int ToAscii(
        int uVirtKey,   // virtual-key code 
        int uScanCode,  // scan code 
        byte[] lpbKeyState, // key-state array 
        byte[] lpwTransKey, // buffer for translated key 
        int fuState     // active-menu flag 
        );

        [DllImport("user32")]
        public static extern int GetKeyboardState(
        byte[] pbKeyState   // address of key-state array 
        );

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        #endregion

        #region  API结构
        /// <summary>
        /// Field order must match the Win32 structure exactly; sequential layout keeps declaration
        /// order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class KeyboardHookStruct
        {
            public int vkCode;      //定一个虚拟键码。该代码必须有一个价值的范围1至254
            public int scanCode;    //指定的硬件扫描码的关键
            public int flags;       //键标志
            public int time;        //指定的时间戳记的这个讯息
            public int dwExtraInfo; //指定额外信息相关的信息
        }
        #endregion
    }
}
