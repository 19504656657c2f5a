/*
 * Holds one deposit for a member: the amounts, pay mode and remark, the tables to pick pay modes
 * and marketing activities from, and the plan details computed for it. It has the same members as
 * MemberRechargeViewModel, adds MarkId, MemberMarkIds and ListPlanDetail, and has no OperId.
 */
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.Models;
using System.Collections.Generic;
using System.Data;

namespace EVMETOR.Food.Tools.ViewModels
{
    /// <summary>
    /// All properties are plain auto-properties without change notification, so code changes to
    /// them do not refresh bound controls.
    /// </summary>
    public class MemberRechargeNewViewModel : BaseViewModel
    {
        /// <summary>
        /// 充值会员资料
        /// </summary>
        public MemberInfo Member
        {
            get;
            set;
        }

        /// <summary>
        /// 最后一笔充值数据
        /// </summary>
        public DepositRecord LastDeposit { get; set; }

        /// <summary>
        /// 实际收取的金额
        /// </summary>
        public decimal RealAmount { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal RechargeAmount
        {
            get;
            set;
        }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal PresentAmount { get; set; }

        /// <summary>
        /// 会员充值后账户信息
        /// </summary>
        public decimal AfterAmount { get; set; }

        /// <summary>
        /// 充值方式
        /// </summary>
        public string PayMode { get; set; }
        /// <summary>
        /// 营销活动
        /// </summary>
        public string MarkId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 充值方式列表
        /// </summary>
        public DataTable PaymentModes { get; set; }

        public DataTable MemberMarkIds { get; set; }

        /// <summary>
        /// OperDate is held as text, not as a DateTime.
        /// </summary>
        public string OperDate { get; set; }

        /// <summary>
        /// Leaves every property unset: Member, LastDeposit, the tables and ListPlanDetail are null
        /// and the amounts are zero until filled.
        /// </summary>
        public MemberRechargeNewViewModel() { }

        /// <summary>
        /// 后台计算的活动方案
        /// </summary>
        public List<BasicPlanDetailModel> ListPlanDetail { get; set; }

    }
}
