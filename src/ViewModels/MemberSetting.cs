/*
 * Holds member card and recharge parameters. Most properties carry a Description naming the
 * parameter table and column they map to, and some also carry a DefaultValue. Both attributes are
 * metadata only: DefaultValueAttribute does not initialize a property, so a newly built instance
 * has null, false and zero rather than the listed defaults until something fills it. Payment modes
 * and mark options are carried as DataTables, and the IC card address properties are fixed
 * constants with no setters.
 */
using System.Data;
using System.ComponentModel;

namespace EVMETOR.Food.Tools.ViewModels
{
    /// <summary>
    /// Values come from whatever code reads the tagged columns. DepositPresentMode and
    /// DepositPresentIntegralMode are plain ints, so values outside the documented 1 to 3 are not
    /// rejected here. MaxRechargeLimit's DefaultValue is given as text although the property is a
    /// decimal, which only matters to code that reads the attribute.
    /// </summary>
    public class MemberSetting
    {
        /// <summary>
        /// IC卡密码,默认FFFFFF
        /// </summary>
        [Description("t_hq_m_parameter.vip_ic_password")]
        [DefaultValue("FFFFFF")]
        public string ICCardPassword { get; set; }

        /// <summary>
        /// 会员卡是否出售员开卡即变成生效状态,默认 否
        /// </summary>
        [Description("t_hq_m_parameter.send_out_card")]
        [DefaultValue(false)]
        public bool MakeAsSendCard { get; set; }

        /// <summary>
        /// 默认初始充值支付方式,默认现金
        /// </summary>
        [Description("t_hq_m_parameter.defpay")]
        [DefaultValue("00")]
        public string DefaultPayMode { get; set; }

        /// <summary>
        /// 充值最大额度,默认999999
        /// </summary>
        [Description("t_m_parameter.m_max_deposit")]
        [DefaultValue("999999")]
        public decimal MaxRechargeLimit { get; set; }

        /// <summary>
        /// 充值不能小于零，充值金额等于实付金额,直接定值
        /// </summary>
        [Description("t_m_parameter.m_deposit_negative")]
        public bool DepositEqualsReal { get; set; }

        /// <summary>
        /// 是否允许0充值
        /// </summary>
        [Description("t_m_parameter.m_allow_zero")]
        public bool AllowZeroAmount { get; set; }

        /// <summary>
        /// 启用充值赠送
        /// </summary>
        [Description("t_hq_m_parameter.deposit_return")]
        public bool EnableDepositPresent { get; set; }
        /// <summary>
        /// 充值赠送模式
        /// 充值赠送模式,1=多级累计,2=等级替换,3=小于
        /// </summary>
        [Description("t_hq_m_parameter.deposit_present_mode")]
        public int DepositPresentMode { get; set; }
        /// <summary>
        /// 启用充值赠送赠送积分
        /// </summary>
        [Description("t_hq_m_parameter.rechargeGiftIntegral")]
        public bool EnableDepositPresentIntegral { get; set; }


        /// <summary>
        /// 充值赠送模式
        /// 赠送积分模式,1=多级累计,2=等级替换,3=小于
        /// </summary>
        [Description("t_hq_m_parameter.giftIntegralMode")]
        public int DepositPresentIntegralMode { get; set; }

        /// <summary>
        ///  启用销售小结自定义赠送
        /// </summary>
        [Description("t_hq_m_parameter.m_custom_present")]
        public bool CustPresent { get; set; }


        /// <summary>
        /// 充值方式列表
        /// </summary>
        public DataTable MemberPaymentModes { get; set; }
        
        /// <summary>
        /// “ic卡，mifare1卡地址 扇区地址
        /// </summary>
        public int SectorAddress
        {
            // Getter-only constant with no backing field, so it always returns 2. It can't be
            // loaded from the parameter tables the way the other settings are, and it can only
            // change in code.
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// “ic卡，mifare1卡地址 会员编号地址
        /// </summary>
        public int IdAddress
        {
            // Always 0, a different fixed position from BalanceAddress's 1. Neither position can
            // be configured.
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// “ic卡，mifare1卡地址 余额地址
        /// </summary>
        public int BalanceAddress
        {
            // Always 1. Same fixed, non-configurable pattern as SectorAddress and IdAddress.
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// 会员特殊标识-选项
        /// </summary>
        public DataTable MemberMarkIds { get; set; }
    }
}
