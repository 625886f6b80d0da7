using System.ComponentModel;
using Licensing;

namespace BELTENIA
{
    /// <summary>
    /// 版本锁定：许可检查与远程日期格式
    /// </summary>
    [LicenseProvider(typeof(ProtectedLicenseProvider))]
    public static class Parameter_Security
    {
        /// <summary>
        /// True while this copy holds no valid licence; each call checks again.
        /// </summary>
        public static bool IsVersionLimit()
        {
            return !LicenseManager.IsValid(typeof(Parameter_Security));
        }

        public static bool IsStopDbClick()
        {
            return IsVersionLimit();
        }

        /// <summary>
        /// Dates as yyyyMMdd, so that as integers they sort in time order.
        /// </summary>
        public static string Date_Netremote_Format()
        {
            return "yyyyMMdd";
        }

        public static string Date_Netremote_ByHourFormat()
        {
            return "HH";
        }
    }
}
