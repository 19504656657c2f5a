/*
 * Declares the member operations the tool's screens use: member types and member lookup, card
 * state, issue and clearing, deposits and their reversal, present amounts, market plans, settings
 * and parameters. Methods with a ref errMsg pair a bool result with a message. MemberUnDeposit
 * takes a DepositRecord, the type GetLastDepositRecord returns. CalcatuePresentAmountNew also
 * hands back a ticket number and points through its out parameters.
 */
using EVMETOR.Food.Tools.Models;
using EVMETOR.Food.Tools.ViewModels;
using System.Collections.Generic;

namespace EVMETOR.Food.Tools.Business
{
    /// <summary>
    /// 会员服务
    /// </summary>
    public interface IMemberService
    {
        IList<MemberType> GetMemberTypes();
        IList<MemberInfo> FindMembers(MemberQueryModel condiction);
        MemberInfo GetMemberByNo(string memberNo);
        bool SetMemberCardState(MemberInfo member);
        bool SaveMemberLog(MemberLog log);
        MemberSetting GetCurrentMemberSetting();
        bool SendMemberCard(SendMemberCardModel model, ref string errMsg);
        bool MemberDeposit(MemberRechargeViewModel model, ref string errMsg);
        bool MemberUnDeposit(DepositRecord record, ref string errMsg);
        decimal CalcatuePresentAmount(MemberInfo member, decimal depositAmount);
        DepositRecord GetLastDepositRecord(string memberNo);
        bool ClearMemberCard(string memberno);
        string GetVipParamenter(string paraNo);
        string GetCardCuramount(string memberNo);
        List<BasicPlanDetailModel> GetCurrentMarketPlan(string memberno, string typeno, string branchno);
        bool SaveCardRechargeNew(MemberRechargeSubmitModel model, ref string errMsg);
        decimal CalcatuePresentAmountNew(MemberInfo member, decimal depositAmount, out string ticketNo, out decimal point);
    }
}
