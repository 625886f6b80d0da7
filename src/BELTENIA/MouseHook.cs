using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BELTENIA
{
    public delegate int DelMouseHookProc(int nCode, Int32 wParam, IntPtr lParam);

    /// <summary>
    /// 全局鼠标钩子：两次左键按下在系统双击时间内时引发 OnMouseDbClick_TZWZ
    /// </summary>
    public class MouseHook
    {
        private int hMouseHook = 0;
        // Kept referenced while hooked, so the collector does not free the procedure Windows calls.
        private DelMouseHookProc MouseHookProcedure;
        private DateTime preClickTime = DateTime.MinValue;

        public event MouseEventHandler OnMouseDbClick_TZWZ;

        public void SetMouseHook()
        {
            if (hMouseHook == 0)
            {
                MouseHookProcedure = new DelMouseHookProc(MouseHookProc);
                hMouseHook = MouseWin32Api.SetWindowsHookEx(MouseWin32Api.WH_MOUSE_LL, MouseHookProcedure, MouseWin32Api.GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
            }
        }

        public void UnMouseHook()
        {
            if (hMouseHook != 0)
            {
                MouseWin32Api.UnhookWindowsHookEx(hMouseHook);
                hMouseHook = 0;
                MouseHookProcedure = null;
            }
        }

        private int MouseHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            if (nCode >= 0 && wParam == MouseWin32Api.WM_LBUTTONDOWN)
            {
                MouseWin32Api.MouseHookStruct mouseHookStruct = (MouseWin32Api.MouseHookStruct)Marshal.PtrToStructure(lParam, typeof(MouseWin32Api.MouseHookStruct));
                DateTime now = DateTime.Now;
                if ((now - preClickTime).TotalMilliseconds < MouseWin32Api.GetDoubleClickTime())
                {
                    // A third quick click starts a new pair rather than making a second double click.
                    preClickTime = DateTime.MinValue;
                    if (OnMouseDbClick_TZWZ != null)
                        OnMouseDbClick_TZWZ(this, new MouseEventArgs(MouseButtons.Left, 2, mouseHookStruct.pt.x, mouseHookStruct.pt.y, 0));
                }
                else
                {
                    preClickTime = now;
                }
            }
            return MouseWin32Api.CallNextHookEx(hMouseHook, nCode, wParam, lParam);
        }
    }
}
