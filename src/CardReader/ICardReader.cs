/*
 * Defines the contract the card readers share: connect on a port at a baud rate, then read, write
 * or rekey a sector's block, each reporting failure through errMsg. The Debug extension lets an
 * implementation hand its outcome message to an optional UI callback and return its result in one
 * expression, as in return this.Debug(false, msg).
 */
using System;

namespace EVMETOR.Food.Tools.CardReader
{
    /// <summary>
    /// 读卡器
    /// </summary>
    public interface ICardReader
    {
        /// <summary>
        /// 型号,即设置中保存的读卡器类型
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// 依赖的文件,多个以逗号分隔
        /// </summary>
        string DllName { get; }

        bool IsConnected { get; }

        Action<string> DebugRefreshUI { get; set; }

        bool Connect(short port, int baud);

        string ReadData(int sector, int block, string password, ref string errMsg);

        bool WriteData(int sector, int block, string password, string text, ref string errMsg);

        bool ChangePassword(int sector, string oldPwd, string newPwdA, string newPwdB, ref string errMsg);

        bool WriteEvmetor(ref string errMsg, bool isEvmetor = true);

        bool VildCard(ref string errMsg);
    }

    public static class CardReaderDebug
    {
        /// <summary>
        /// 设置了调试显示DebugRefreshUI时把msg交给它,原样返回result
        /// </summary>
        public static T Debug<T>(this ICardReader reader, T result, string msg)
        {
            if (reader.DebugRefreshUI != null)
            {
                reader.DebugRefreshUI(msg);
            }
            return result;
        }
    }
}
