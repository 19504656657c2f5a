/*
 * Holds one member recharge flow as plain auto-properties: the deposit and real amounts, pay mode,
 * operator, time, remark and the balance afterwards. The properties raise no change events of
 * their own.
 */
using System;


namespace EVMETOR.Food.Tools.ViewModels
{
    public class DepositRecord : BaseViewModel
    {
        public int FlowId { get; set; }
        public string MemberNo { get; set; }
        public string CardNo { get; set; }
        public decimal DepositAmount { get; set; }
        public decimal RealAmount { get; set; }
        public string PayModeNo { get; set; }
        public string OperId { get; set; }
        public DateTime OperDate { get; set; }
        public string Remark { get; set; }
        public decimal CurrentBalance { get; set; }
        public string FlowNo_UUID { get; set; }
    }
}
