/*
 * Holds one deposit for a member: the member, the last deposit, the amounts, the pay mode and
 * remark, the pay mode table and the operator.
 */
using EVMETOR.Food.Tools.Business;
using System.Data;

namespace EVMETOR.Food.Tools.ViewModels
{
    /// <summary>
    /// Plain auto-properties without change notification, so code changes to them do not refresh
    /// bound controls.
    /// </summary>
    public class MemberRechargeViewModel : BaseViewModel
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
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 充值方式列表
        /// </summary>
        public DataTable PaymentModes { get; set; }

        /// <summary>
        /// OperDate and OperId are text, so their format depends on whoever fills them.
        /// </summary>
        public string OperDate { get; set; }
        public string OperId { get; set; }

        /// <summary>
        /// Leaves Member, LastDeposit and PaymentModes null and every amount at zero.
        /// </summary>
        public MemberRechargeViewModel() { }
    }
}
