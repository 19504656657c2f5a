/*
 * Converts member balances and card data to encrypted form and back. The balance and card methods
 * build a GET URL on the configured web address, URL-encode the argument, send it through
 * WebHelper.InovkeQueryNew and return the Data field of the APIResult JSON that comes back. The
 * balance methods log both request and result and rethrow exceptions, while the card methods log
 * exceptions and return an empty string. DecryptString and EncryptString instead call the native
 * library in process, sizing an ANSI StringBuilder buffer from the input's GB2312 byte count.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using EVMETOR.Core;
using Newtonsoft.Json;
using EVMETOR.Food.Tools.Models;
using System.Web;


namespace EVMETOR.Food.Tools.Utils
{
    /// <summary>
    /// 1〕加密数引擎:SIEncrypt;
    /// 2〕说明:该类主要对二个地方的加密解密：
    ///		  （a）数据库中“金额”型字段加密解密
    ///		  （b）IC 卡信息的加密解密
    /// </summary>
    public class SIEncrypt
    {
        /// <summary>
        /// The native entry points take ANSI strings and a caller-sized StringBuilder.
        /// DecryptString and EncryptString below treat an Int32 return of 0 from them as success.
        /// </summary>
        [DllImport("issnetcy.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 IsscyDecrypt(string lpszSrc, StringBuilder sbBuffer, Int32 size);
        [DllImport("issnetcy.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 IsscyEncrypt(string lpszSrc, StringBuilder sbBuffer, Int32 size);
        [DllImport("issnetcy.dll", CharSet = CharSet.Ansi)]
        private static extern Int32 of_amt_encrypt(System.Double amt, IntPtr ip, Int32 size);
        [DllImport("issnetcy.dll", CharSet = CharSet.Ansi)]
        private static extern System.Double of_amt_decrypt(string str);
        [DllImport("issnetcy.dll", CharSet = CharSet.Ansi)]
        public static extern void pbEncrypt(StringBuilder sb);
        [DllImport("issnetcy.dll", CharSet = CharSet.Ansi)]
        public static extern void pbDecrypt(StringBuilder sb);

        /// <summary>
        /// 会员余额解密
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <returns></returns>
        public static decimal MdecryptForVip(string sourceValue)
        {
            try
            {
                // Null, empty or whitespace-only input is treated as a zero balance and the
                // service is never contacted.
                if (string.IsNullOrWhiteSpace(sourceValue))
                {
                    Logger.Info($"会员解密时检测到加密字符串为null或空字符串,直接返回0！");
                    return decimal.Zero;
                }
                // UrlEncode is needed because the value is placed in a query string, where
                // characters such as +, & or = would otherwise change how the server splits it.
                var url = string.Format("{0}/MemberData/MemberDecryptForVip?sourceValue={1}", Singleton<AppConfig>.Instance.WebAddress, HttpUtility.UrlEncode(sourceValue));
                Logger.Info($"【#001】会员余额解密请求URL:{ url}");
                // InovkeQueryNew catches errors raised while getting or reading the response and
                // returns a serialized APIResult with State false. Such failures therefore end in
                // the State check below rather than in this method's catch.
                var strres = WebHelper.InovkeQueryNew("", url, "get", "application/json;charset=utf-8");

                Logger.Info($"【#002】会员余额解密请求结果:{strres}");

                // An empty reply and a State of false both return zero, the same value produced by
                // blank input above.
                if (string.IsNullOrWhiteSpace(strres))
                {
                    return decimal.Zero;
                }
                var apires = JsonConvert.DeserializeObject<APIResult>(strres);
                if (apires.State == false)
                {
                    return decimal.Zero;
                }
                // Data is typed object, so Json.NET leaves there whatever token the service sent,
                // and the conversion to decimal is done by TryDec.
                return apires.Data.TryDec();
            }
            catch (Exception ex)
            {
                Logger.Error($"参数：sourceValue={sourceValue}",ex);
                // After logging, the exception is passed on to the caller. Here a JSON or network
                // error escapes, whereas Card_Encrypt and Card_Decrypt turn every exception into
                // an empty string.
                throw ex;
            }
        }
        /// <summary>
        /// 会员余额加密
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <returns></returns>
        public static string MencryptForVip(decimal sourceValue)
        {
            try
            {
                // The amount is formatted with the invariant culture, so 12.5m is sent as 12.5
                // whatever the decimal separator of the current culture.
                var url = string.Format("{0}/MemberData/MemberEncryptForVip?sourceValue={1}", Singleton<AppConfig>.Instance.WebAddress, HttpUtility.UrlEncode(sourceValue.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                Logger.Info($"【#101】会员余额加密请求URL:{ url}");
                var strres = WebHelper.InovkeQueryNew("", url, "get", "application/json;charset=utf-8");
                Logger.Info($"【#102】会员余额加密请求结果:{strres}");
                // An empty reply or a State of false gives an empty string, which is the same
                // result Card_Encrypt gives on failure.
                if (string.IsNullOrWhiteSpace(strres))
                {
                    return "";
                }
                var apires = JsonConvert.DeserializeObject<APIResult>(strres);
                if (apires.State == false)
                {
                    return "";
                }
                return apires.Data.TryStr();
            }
            catch (Exception ex)
            {
                Logger.Error($"参数：sourceValue={sourceValue}", ex);
                throw ex;
            }
        }

        /// <summary>
        /// 会员卡加密
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <returns></returns>
        public static string Card_Encrypt(string sourceValue)
        {
            try
            {
                var url = string.Format("{0}/MemberData/Card_Encrypt?sourceValue={1}", Singleton<AppConfig>.Instance.WebAddress, HttpUtility.UrlEncode(sourceValue));
                var strres = WebHelper.InovkeQueryNew("", url, "get", "application/json;charset=utf-8");
                if (string.IsNullOrWhiteSpace(strres))
                {
                    return "";
                }
                var apires = JsonConvert.DeserializeObject<APIResult>(strres);
                if (apires.State == false)
                {
                    return "";
                }
                return apires.Data.TryStr();
            }
            catch (Exception ex)
            {
                Logger.Error($"辅助工具会员卡加密 参数：sourceValue={sourceValue}", ex);
                // Any exception is logged and replaced by an empty string, so callers receive a
                // value here instead of an exception.
                return "";
            }
        }

        /// <summary>
        /// 会员卡解密
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <returns></returns>
        public static string Card_Decrypt(string sourceValue)
        {
            try
            {
                var url = string.Format("{0}/MemberData/Card_Decrypt?sourceValue={1}", Singleton<AppConfig>.Instance.WebAddress, HttpUtility.UrlEncode(sourceValue));
                var strres = WebHelper.InovkeQueryNew("", url, "get", "application/json;charset=utf-8");
                if (string.IsNullOrWhiteSpace(strres))
                {
                    return "";
                }
                var apires = JsonConvert.DeserializeObject<APIResult>(strres);
                if (apires.State == false)
                {
                    return "";
                }
                return apires.Data.TryStr();
            }
            catch (Exception ex)
            {
                Logger.Error($"辅助工具会员卡解密 参数：sourceValue={sourceValue}", ex);
                // Same failure handling as Card_Encrypt: an empty reply, State false or an
                // exception all give an empty string.
                return "";
            }
        }

        public static decimal DecryptAmount(string sourceValue)
        {
            // Same behaviour as MdecryptForVip, including zero for blank input and rethrown
            // exceptions.
            return MdecryptForVip(sourceValue);
        }

        public static string EncryptAmount(decimal amt)
        {
            // Same behaviour as MencryptForVip, including an empty string when the service reports
            // failure.
            return MencryptForVip(amt);
        }

        /// <summary>
        /// 字符解密
        /// </summary>
        /// <param name="lpszSrc"></param>
        /// <returns></returns>
        public static string DecryptString(string lpszSrc)
        {
            Int32 size;
            // The buffer size is twice the GB2312 byte count of the input and is passed to the
            // native call as its size argument. For example, 32 bytes of input give a buffer of
            // 64.
            size = Encoding.GetEncoding("GB2312").GetByteCount(lpszSrc);
            size *= 2;
            StringBuilder sbBuffer = new StringBuilder(size);
            Int32 nRet = IsscyDecrypt(lpszSrc, sbBuffer, size);
            // Any nonzero return code is turned into an ApplicationException, so no partial result
            // is ever returned.
            if (nRet != 0) throw new ApplicationException("IsscyDecrypt异常!");
            // Trailing NUL characters left in the marshalled buffer are trimmed before the text is
            // returned.
            return sbBuffer.ToString().TrimEnd('\0');
        }

        /// <summary>
        /// 字符加密
        /// </summary>
        /// <param name="lpszSrc"></param>
        /// <returns></returns>
        public static string EncryptString(string lpszSrc)
        {
            Int32 size;
            size = Encoding.GetEncoding("GB2312").GetByteCount(lpszSrc);
            // The byte count is rounded up to a multiple of 8, doubled, and then increased by one.
            // For example, 10 bytes become 16, then 32, then 33; an empty string gives 1.
            size = (size + 7) / 8 * 8 * 2 + 1;
            StringBuilder sbBuffer = new StringBuilder(size);
            Int32 nRet = IsscyEncrypt(lpszSrc, sbBuffer, size);
            if (nRet != 0) throw new ApplicationException("IsscyEncrypt异常!");
            return sbBuffer.ToString().TrimEnd('\0');
        }


        /// <summary>
        /// 会员卡的加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string pbEncrypt(string str)
        {
            // Forwards to the same-named method of the SIEncrypt class in the core namespace, not
            // to the extern pbEncrypt(StringBuilder) above. The string argument is what selects
            // that call.
            return EVMETOR.Core.Utils.SIEncrypt.pbEncrypt(str);
        }

        /// <summary>
        /// 会员卡的解密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string pbDecrypt(string str)
        {
            // Like pbEncrypt, this forwards to the core SIEncrypt class rather than to the extern
            // taking a StringBuilder.
            return EVMETOR.Core.Utils.SIEncrypt.pbDecrypt(str);
        }


    }
}
