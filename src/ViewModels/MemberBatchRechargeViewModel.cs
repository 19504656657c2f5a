/*
 * Holds the state behind a batch member recharge screen: query conditions, member type and payment
 * mode lists, operation date, recharge and paid amounts, chosen pay mode, and the member list.
 * Only RechargeBtnText and Members raise change notifications through the base class. The other
 * properties are plain auto-properties, so a bound view sees a new value only when it next reads
 * it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

namespace EVMETOR.Food.Tools.ViewModels
{
    public class MemberBatchRechargeViewModel : BaseViewModel
    {
        /// <summary>
        /// 执行批量充值按钮的文本
        /// </summary>
        private string _RechargeBtnText = "批量充值";
        public string RechargeBtnText
        {
            get
            {
                return _RechargeBtnText;
            }
            set
            {
                _RechargeBtnText = value;
                // Passes an empty property name rather than "RechargeBtnText", so which bindings
                // refresh depends on how the base class handles that name.
                OnPropertyChanged("");
            }
        }

        /// <summary>
        /// 会员查询条件
        /// </summary>
        public MemberQueryModel Condiction { get; set; }

        /// <summary>
        /// 会员类型列表
        /// </summary>
        public IList<MemberType> MemberTypeList { get; set; }

        /// <summary>
        /// 支付方式列表
        /// </summary>
        public DataTable PaymentModes { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        public string OperDate { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal RechargeAmount { get; set; }

        /// <summary>
        /// 实付金额
        /// </summary>
        public decimal RealPayAmount { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayMode { get; set; }

        private ObservableCollection<MemberInfo> _members;
        /// <summary>
        /// 会员列表
        /// </summary>
        public ObservableCollection<MemberInfo> Members
        {
            get
            {
                return _members;
            }
            set
            {
                _members = value;
                // Fires only when the whole collection is replaced; adding or removing members is
                // reported by the ObservableCollection itself.
                OnPropertyChanged("Members");
            }
        }
    }
}
