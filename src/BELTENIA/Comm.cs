using System;
using System.Collections.Generic;
using System.IO;

namespace BELTENIA
{
    /// <summary>
    /// 公共状态：钩子、文字输入框、输入法命令表和注册信息
    /// </summary>
    public static class Comm
    {
        public static KeyboardHook Keyboardhook;
        public static MouseHook Mousehook;

        public static string wzkWenZi_InPutText = "";
        public static bool wzkWenZi_State = false;

        public static DateTime Comm_PARTIALREGEN_PreClickTime;

        // Command names, upper case, one per entry; SheZhi_Tc edits them.
        public static List<string> ShuRuFa_AdditionalCommand2CN = new List<string>();
        public static List<string> ShuRuFa_DefaultCommand2CN = new List<string>();
        public static List<string> ShuRuFa_DefaultCommand2EN = new List<string>();
        public static int ShuRuFa_CommandShow = 0;
        public static int ShuRuFa_TianZheng = 0;
        public static int ShuRuFa_NotUsed = 0;

        public static string Register_ExpirationDate = "";
        public static string Register_Name = "";
        public static string Register_Tel = "";

        /// <summary>
        /// The plug-in DLL's folder, with a trailing separator.
        /// </summary>
        public static string ProgramPath = Path.GetDirectoryName(typeof(Comm).Assembly.Location) + Path.DirectorySeparatorChar;
    }
}
