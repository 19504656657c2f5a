/*
 * Conversions of loosely typed values, such as the Data of a service reply or the text of a box.
 */
using System;

namespace EVMETOR.Core
{
    public static class Extensions
    {
        /// <summary>
        /// 是否为数字;空白或非数字的文本不是数字
        /// </summary>
        public static bool IsDecimal(this string str, bool allowNegative = true)
        {
            decimal d;
            return decimal.TryParse(str, out d) && (allowNegative || d >= 0);
        }

        /// <summary>
        /// 转为金额,不能转换时为0
        /// </summary>
        public static decimal TryDec(this object value)
        {
            try
            {
                return Convert.ToDecimal(value);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static string TryStr(this object value)
        {
            return value == null ? string.Empty : value.ToString();
        }
    }
}
