/*
 * Gathers what one recharge submission needs: the member, the paid, recharge and present amounts,
 * points, memo, operator, branch, pay mode, terminal, chosen plan and mark id. Memo's
 * DisplayFormat asks binders that honour DataAnnotations to keep an empty memo as an empty string
 * instead of null. No rule here ties RechargeMoney, RealPayMoney and PresentMoney together, and
 * nothing in this class reads the DepositEqualsReal setting.
 */
using EVMETOR.Food.Tools.ViewModels;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.Food.Tools.Models
{
   public class MemberRechargeSubmitModel
    {
        /// <summary>
        /// 当前会员
        /// </summary>
        public MemberInfo CurrentMember { get; set; }
        /// <summary>
        /// 充值实付金额
        /// </summary>
        public decimal RealPayMoney { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal PresentMoney { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal RechargeMoney { get; set; }
        /// <summary>
        /// 赠送积分
        /// </summary>
        public decimal Point { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull =false)]
        public string Memo { get; set; }
        /// <summary>
        /// 操作员编码
        /// </summary>
        public string OperID { get; set; }
        /// <summary>
        /// 分店编号
        /// </summary>
        public string BranchNo { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayModeNo { get; set; }
        /// <summary>
        /// 收银机ID
        /// </summary>
        public string Computer { get; set; }
        /// <summary>
        /// 当前套餐
        /// </summary>
        public BasicPlanDetailModel CurrentPlan { get; set; }
        /// <summary>
        /// 会员标识码
        /// </summary>
        public string MarkId { get; set; }
    }
}
