/*
 * Card data cipher: runs the in-place pbEncrypt and pbDecrypt of issnetcy.dll, declared in
 * EVMETOR.Food.Tools.Utils.SIEncrypt, over a copy of the text.
 */
using System.Text;

namespace EVMETOR.Core.Utils
{
    public static class SIEncrypt
    {
        public static string pbEncrypt(string str)
        {
            var sb = new StringBuilder(str);
            EVMETOR.Food.Tools.Utils.SIEncrypt.pbEncrypt(sb);
            return sb.ToString();
        }

        public static string pbDecrypt(string str)
        {
            var sb = new StringBuilder(str);
            EVMETOR.Food.Tools.Utils.SIEncrypt.pbDecrypt(sb);
            return sb.ToString();
        }
    }
}
