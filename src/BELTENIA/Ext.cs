using System;
using System.Runtime.InteropServices;

namespace BELTENIA
{
    /// <summary>
    /// 切换输入法：中文（简体，中国）或英文（美国）键盘布局
    /// </summary>
    public static class Ext
    {
        /// <summary>
        /// Loads the layout if needed and makes it the active one.
        /// </summary>
        public const uint KLF_ACTIVATE = 0x00000001;

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr LoadKeyboardLayout(string pwszKLID, uint Flags);

        public static void SetChineseLanguage()
        {
            LoadKeyboardLayout("00000804", KLF_ACTIVATE);
        }

        public static void SetEnglishLanguage()
        {
            LoadKeyboardLayout("00000409", KLF_ACTIVATE);
        }
    }
}
