/*
 * Describes one recharge plan tier and builds its list caption. ShowText joins the index, the
 * recharge amount and only the first reward that applies: the present amount, otherwise the
 * present score, otherwise the other text.
 */
namespace EVMETOR.Food.Tools.Models
{
    public class BasicPlanDetailModel
    {
        /// <summary>
        /// 充值计划号
        /// </summary>
        public string BasicPlanNo { get; set; }
        
        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal RechargeAmount { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? PresentAmount { get; set; }
        /// <summary>
        /// 赠送积分
        /// </summary>
        public int? PresentScore { get; set; }
        /// <summary>
        /// 其他赠送ID
        /// </summary>
        public int OtherPresentID { get; set; }
        public string other { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int index { get; set; }
        public string marketno { get; set; }

        public string ShowText
        {
            get
            {
                string str = "";
                // An index of 0 or below leaves out the numbered prefix.
                if (index > 0)
                {
                    str = index + ".";
                }
                str += "充值:";
                // A zero recharge amount leaves the caption with just the label and no number.
                if (RechargeAmount > 0)
                {
                    str += RechargeAmount.ToString("0.00");
                }
                // Comparing a null nullable with > gives false, so a null PresentAmount falls
                // through to the score check. For example, index 2, recharge 100, present null and
                // score 50 give 2.充值:100.00 赠送积分:50.00.
                if (PresentAmount > 0)
                {
                    str += " 赠送金额:" + PresentAmount.Value.ToString("0.00");
                }
                else if (PresentScore > 0)
                {
                    str += " 赠送积分:" + PresentScore.Value.ToString("0.00");
                }
                else if (!string.IsNullOrEmpty(other))
                {
                    str += " 其他:" + other;
                }
                return str;
            }
        }
        /// <summary>
        /// 充值界面颜色
        /// </summary>
        public System.Windows.Media.Brush ItemColor
        {
            get
            {
                // Every read creates a new Wheat brush, whatever the plan's data.
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Wheat);
            }
        }
    }
}
