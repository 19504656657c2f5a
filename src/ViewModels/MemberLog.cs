/*
 * Holds one member log entry: member number, matter, memo and operator id, all plain strings with
 * no validation.
 */
namespace EVMETOR.Food.Tools.ViewModels
{
    /// <summary>
    /// 会员日志表
    /// </summary>
    public class MemberLog
    {
        public string MemberNo { get; set; }

        public string Matter { get; set; }

        public string Memo { get; set; }

        public string OperId { get; set; }
    }
}
