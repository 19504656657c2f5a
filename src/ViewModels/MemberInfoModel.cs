/*
 * Defines member data: a type tree, query criteria for the member list, and the member record that
 * card issuing and deposits bind to. Only CardState and CardFlag raise PropertyChanged, so only
 * they refresh bound controls when code changes them. Every other member property is a plain
 * auto-property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using EVMETOR.Food.Tools.Models;

namespace EVMETOR.Food.Tools.ViewModels
{
    /// <summary>
    /// Member type node; Children nests subtypes to any depth.
    /// </summary>
    public class MemberType
    {
        public string No { get; set; }
        public string Name { get; set; }

        public bool IsExpanded { get; set; }
        public IList<MemberType> Children { get; set; }
    }

    /// <summary>
    /// Filter values for the member list; Status uses the codes offered by MemberDataViewModel.
    /// </summary>
    public class MemberQueryModel
    {
        public string No { get; set; }
        public string Phone { get; set; }
        public string TypeNo { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Gender and Sex, TypeNo and Type, and MemberBaseAmount and BaseAmount each share one
    /// description. The card-issue window binds Type, Status and BaseAmount, and it issues
    /// DefaultAmount plus BaseAmount. It loads a card reader only when Attribute is "2". Birth and
    /// ValidDate are non-nullable DateTime, so an unset value reaches the bound DatePickers as
    /// DateTime.MinValue. Vch_Amount is a string, unlike the other amounts.
    /// </summary>
    public class MemberInfo:BaseViewModel
    {
        #region Common
        /// <summary>
        /// 编号
        /// </summary>
        public string No { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 会员名字
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public string Gender { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string Sex { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string TypeNo { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
          public DateTime Birth { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 身份证编号
        /// </summary>
        public string IdNum { get; set; }

        /// <summary>
        /// 会员状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 会员状态代码
        /// </summary>
        public string StatusCode { get; set; }
        private string _cardState = null;
        /// <summary>
        /// 是否制卡标识
        ///  /// N:未制卡；I：已制卡
        /// </summary>
        public string CardState
        {
            get { return this._cardState; }
            set
            {
                // The setter notifies every time, even when the value does not change.
                this._cardState = value;
                this.OnPropertyChanged("CardState");
            }
        }

        /// <summary>
        /// Backing field for CardFlag; N means not issued and Y means issued, and the card-issue
        /// window sets Y before calling the service.
        /// </summary>
        private string _cardFlag = null;
        /// <summary>
        /// 是否发卡标识
        ///  /// N：未发卡; Y；已发卡
        /// </summary>
        public string CardFlag
        {
            get { return this._cardFlag; }
            set
            {
                // Like CardState, this notifies every time so bound controls such as txtCardFlag
                // show the new flag.
                this._cardFlag = value;
                this.OnPropertyChanged("CardFlag");
            }
        }

        /// <summary>
        /// 制卡门店号
        /// </summary>
        public string MakeBranch { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime ValidDate { get; set; }

        /// <summary>
        /// 免费储值基础
        /// </summary>
        public decimal MemberBaseAmount { get; set; }
        /// <summary>
        /// 免费储值基础
        /// </summary>
        public decimal BaseAmount { get; set; }

        /// <summary>
        /// 默认储值
        /// </summary>
        public decimal DefaultAmount { get; set; }

        /// <summary>
        /// 属性
        /// </summary>
        public string Attribute { get; set; }

        /// <summary>
        /// 账户余额
        /// </summary>
        public decimal Balance { get; set; }

        /// <summary>
        /// 账户实际余额
        /// </summary>
        public decimal RealBalance { get; set; }

        /// <summary>
        /// 录入人
        /// </summary>
        public string OperName { get; set; }

        /// <summary>
        /// 录入时间
        /// </summary>
        public DateTime OperDate { get; set; }

        /// <summary>
        /// E-mail
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 爱好
        /// </summary>
        public string Liking { get; set; }

        /// <summary>
        /// 备用一
        /// </summary>
        public string Memo1 { get; set; }

        /// <summary>
        /// 备用二
        /// </summary>
        public string Memo2 { get; set; }

        /// <summary>
        /// 备用三
        /// </summary>
        public string Memo3 { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public string Vch_Amount { get; set; }
        /// <summary>
        /// 操作员ID
        /// </summary>
        public string OperId { get; set; }

         /// <summary>
        /// 当日储值累计金额
        /// </summary>
        public decimal DepositAmount { get; set; }

        #endregion
    }
}
