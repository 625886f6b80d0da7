using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BELTENIA
{
    public delegate int DelKeyboardHookProc(int nCode, Int32 wParam, IntPtr lParam);

    /// <summary>
    /// 全局键盘钩子：按下键时引发 OnKeyDownEvent
    /// </summary>
    public class KeyboardHook
    {
        private int hKeyboardHook = 0;
        // Kept referenced while hooked, so the collector does not free the procedure Windows calls.
        private DelKeyboardHookProc KeyboardHookProcedure;

        public event KeyEventHandler OnKeyDownEvent;

        public void SetKeyboardHook()
        {
            if (hKeyboardHook == 0)
            {
                KeyboardHookProcedure = new DelKeyboardHookProc(KeyboardHookProc);
                hKeyboardHook = KeyboardWin32Api.SetWindowsHookEx(KeyboardWin32Api.WH_KEYBOARD_LL, KeyboardHookProcedure, KeyboardWin32Api.GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
            }
        }

        public void UnKeyboardHook()
        {
            if (hKeyboardHook != 0)
            {
                KeyboardWin32Api.UnhookWindowsHookEx(hKeyboardHook);
                hKeyboardHook = 0;
                KeyboardHookProcedure = null;
            }
        }

        private int KeyboardHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            if (nCode >= 0 && wParam == KeyboardWin32Api.WM_KEYDOWN && OnKeyDownEvent != null)
            {
                KeyboardWin32Api.KeyboardHookStruct keyboardHookStruct = (KeyboardWin32Api.KeyboardHookStruct)Marshal.PtrToStructure(lParam, typeof(KeyboardWin32Api.KeyboardHookStruct));
                // The modifiers held down go into KeyData with the key.
                OnKeyDownEvent(this, new KeyEventArgs((Keys)keyboardHookStruct.vkCode | Control.ModifierKeys));
            }
            return KeyboardWin32Api.CallNextHookEx(hKeyboardHook, nCode, wParam, lParam);
        }
    }
}
