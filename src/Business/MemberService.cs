/*
 * Wraps the member HTTP endpoints under WebAddress/MemberTool for the tool's business layer. Each
 * public call builds a URL, with query values escaped by EncodeQueryValue, and sends it through
 * WebHelper.InovkeQueryNew as a GET or a JSON POST. It then unwraps the APIResult envelope by its
 * State, Msg and Data fields. Typed results come from serializing Data back to JSON and
 * deserializing it into the target model. Failures are logged and turned into a fallback value
 * (null, false, 0, an empty object or a default string) instead of an exception, and ref errMsg
 * carries the reason for the write operations; the deposit-present point calculation combines a
 * per-type rule list with the current member setting.
 */
using EVMETOR.Core;
using EVMETOR.Core.Caching;
using EVMETOR.Food.Tools.Models;
using EVMETOR.Food.Tools.Utils;
using EVMETOR.Food.Tools.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
namespace EVMETOR.Food.Tools.Business
{
    public class MemberService:IMemberService
    {
        /// <summary>
        /// 缓存
        /// </summary>
        private ICacheManager _cacheManager = null;
        public MemberService()
        {
            _cacheManager = new MemoryCacheManager();
        }

        /// <summary>
        /// Turns a query value into URL-safe text: null becomes an empty parameter, and anything
        /// else is converted with ToString and percent-escaped. So "A&amp;B" is sent as "A%26B" and
        /// cannot split into a second parameter.
        /// </summary>
        private static string EncodeQueryValue(object value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value.ToString());
        }

        /// <summary>
        /// Returns null both when the request fails and when the server returns an empty list, so
        /// callers must null-check before using the result.
        /// </summary>
        public IList<MemberType> GetMemberTypes()
        {
            try
            {
                string url = string.Format("{0}/MemberTool/GetMemberTypes", Singleton<AppConfig>.Instance.WebAddress);
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result)==false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    // Requires both a true State and non-null Data; a true State with null Data is
                    // handled the same as a failure and ends in null.
                    if (rs.State && rs.Data!=null)
                    {
                        // Data arrives as an untyped value, so it is written back to JSON and read
                        // again as the target type; every lookup in this class that returns a
                        // model uses this same round-trip.
                        IList<MemberType> memberTypeList = JsonConvert.DeserializeObject<IList<MemberType>>(JsonConvert.SerializeObject(rs.Data));
                        if (memberTypeList!=null && memberTypeList.Count > 0)
                        {
                            return memberTypeList;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request or from JSON parsing are logged and swallowed, and
                // the method then falls through to null.
                Logger.Error(ex, "GetMemberTypes发生异常！");
            }
            return null;
        }

        /// <summary>
        /// Posts the whole query model as the JSON body; like GetMemberTypes, an empty match list
        /// is reported as null rather than as an empty list.
        /// </summary>
        public IList<MemberInfo> FindMembers(MemberQueryModel condiction)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/FindMembers", Singleton<AppConfig>.Instance.WebAddress);
                var result = WebHelper.InovkeQueryNew( JsonConvert.SerializeObject(condiction),url, "post", "application/json");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State && rs.Data != null)
                    {
                        IList<MemberInfo> memberList = JsonConvert.DeserializeObject<IList<MemberInfo>>(JsonConvert.SerializeObject(rs.Data));
                        if (memberList != null && memberList.Count > 0)
                        {

                            return memberList;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "FindMembers发生异常！");
            }
            return null;
        }

        /// <summary>
        /// Looks up a single member by number; an exception, an empty response, a false State or
        /// null Data all yield null.
        /// </summary>
        public MemberInfo GetMemberByNo(string memberNo)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/GetMemberByNo?memberNo={1}", Singleton<AppConfig>.Instance.WebAddress,EncodeQueryValue(memberNo));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State && rs.Data != null)
                    {
                        MemberInfo member = JsonConvert.DeserializeObject<MemberInfo>(JsonConvert.SerializeObject(rs.Data));
                        if (member != null)
                        {

                            return member;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetMemberByNo发生异常！");
            }
            return null;
        }


        /// <summary>
        /// Sends the member's No and CardNo with the current operator as query parameters and
        /// returns the server's State. An empty response or an exception gives false, and a null
        /// member throws inside the try, so it also ends as a logged false.
        /// </summary>
        public bool SetMemberCardState(MemberInfo member)
        {
            try
            {
                string operid = Singleton<AppConfig>.Instance.CurrentOperator;
                string url = string.Format("{0}/MemberTool/SetMemberCardState?memberNo={1}&operid={2}&cardno={3}", Singleton<AppConfig>.Instance.WebAddress, EncodeQueryValue(member.No), EncodeQueryValue(operid), EncodeQueryValue(member.CardNo));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    return rs.State;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SetMemberCardState发生异常！");
            }
            return false;
        }

        public bool SaveMemberLog(MemberLog log)
        {
            try
            {
                // The operator comes from AppConfig and is written into the caller's log object
                // before serialization, replacing any OperId the caller set.
                log.OperId = Singleton<AppConfig>.Instance.CurrentOperator;
                string url = string.Format("{0}/MemberTool/SaveMemberLog", Singleton<AppConfig>.Instance.WebAddress);
                var result = WebHelper.InovkeQueryNew(JsonConvert.SerializeObject(log), url, "post", "application/json");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    return rs.State;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SaveMemberLog发生异常！");
            }
            return false;
        }



        /// <summary>
        /// Falls back to a default-constructed MemberSetting and never returns null, so
        /// CalculatePresentIntegral can read its flags without a null check; a failed fetch
        /// therefore behaves like a setting with default values.
        /// </summary>
        public MemberSetting GetCurrentMemberSetting()
        {
            try
            {
                string url = string.Format("{0}/MemberTool/GetCurrentMemberSetting", Singleton<AppConfig>.Instance.WebAddress);
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State && rs.Data != null)
                    {
                        MemberSetting memberSetting = JsonConvert.DeserializeObject<MemberSetting>(JsonConvert.SerializeObject(rs.Data));
                        if (memberSetting != null)
                        {
                            return memberSetting;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetCurrentMemberSetting发生异常！");
            }
            return new MemberSetting();
        }

        /// <summary>
        /// Returns true only when the server reports State true. errMsg gets the server Msg on a
        /// false State and the exception message on failure, but keeps its old value when the
        /// response body is empty, so callers should reset it before calling.
        /// </summary>
        public bool SendMemberCard(SendMemberCardModel model, ref string errMsg)
        {
            try
            {
                // Stamps the current operator into the caller's model before it is serialized,
                // replacing any OperId already set.
                model.OperId = Singleton<AppConfig>.Instance.CurrentOperator;
                string url = string.Format("{0}/MemberTool/SendMemberCard", Singleton<AppConfig>.Instance.WebAddress);
                var result = WebHelper.InovkeQueryNew(JsonConvert.SerializeObject(model), url, "post", "application/json");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if(!rs.State)
                    {
                        errMsg = rs.Msg;
                    }
                    return rs.State;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SendMemberCard发生异常！");
                errMsg = ex.Message;
            }
            return false;
        } 


        /// <summary>
        /// Follows the same contract as SendMemberCard: the current operator is stamped into the
        /// model, and errMsg is set only on a false State or an exception.
        /// </summary>
        public bool MemberDeposit(MemberRechargeViewModel model, ref string errMsg)
        {
            try
            {
                model.OperId = Singleton<AppConfig>.Instance.CurrentOperator;
                string url = string.Format("{0}/MemberTool/MemberDeposit", Singleton<AppConfig>.Instance.WebAddress);
                var result = WebHelper.InovkeQueryNew(JsonConvert.SerializeObject(model), url, "post", "application/json");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (!rs.State)
                    {
                        errMsg = rs.Msg;
                    }
                    return rs.State;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MemberDeposit发生异常！");
                errMsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Posts the record to reverse, with the current operator stamped into it; the result and
        /// the errMsg handling match MemberDeposit.
        /// </summary>
        public bool MemberUnDeposit(DepositRecord record, ref string errMsg)
        {
            try
            {
                record.OperId = Singleton<AppConfig>.Instance.CurrentOperator;
                string url = string.Format("{0}/MemberTool/MemberUnDeposit", Singleton<AppConfig>.Instance.WebAddress);
                var result = WebHelper.InovkeQueryNew(JsonConvert.SerializeObject(record), url, "post", "application/json");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (!rs.State)
                    {
                        errMsg = rs.Msg;
                    }
                    return rs.State;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MemberUnDeposit发生异常！");
                errMsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Asks the server for the present amount of a deposit and converts Data with TryDec. A
        /// false State, null Data, an empty response or an exception all return 0, so a 0 result
        /// can also mean the call did not succeed.
        /// </summary>
        public Decimal CalcatuePresentAmount(MemberInfo member, Decimal depositAmount)
        {
            try
            {
                // The amount is formatted with the invariant culture so the server always gets a
                // dot as decimal separator, e.g. 12.5 rather than 12,5 on a machine with a comma
                // locale.
                string url = string.Format("{0}/MemberTool/CalcatuePresentAmount?depositAmount={1}", Singleton<AppConfig>.Instance.WebAddress, depositAmount.ToString(CultureInfo.InvariantCulture));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State)
                    {
                        if (rs.Data != null)
                        {
                            return rs.Data.TryDec();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MemberUnDeposit发生异常！");
            }
            return 0;
        }

        /// <summary>
        /// Returns the member's last deposit record, or null for an exception, an empty response, a
        /// false State or missing Data.
        /// </summary>
        public DepositRecord GetLastDepositRecord(string memberNo)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/GetLastDepositRecord?memberNo={1}", Singleton<AppConfig>.Instance.WebAddress, EncodeQueryValue(memberNo));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State)
                    {
                        if (rs.Data != null)
                        {
                           DepositRecord record = JsonConvert.DeserializeObject<DepositRecord>( JsonConvert.SerializeObject(rs.Data));
                            if (record != null)
                            {
                                return record;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetLastDepositRecord发生异常！");
            }
            return null;
        }

        //  计算存款送积分
        public decimal CalculatePresentIntegral(MemberInfo member, decimal depositAmount)
        {
            // The member type's rules and the current setting are loaded first. The result stays 0
            // unless the setting enables deposit-present points and at least one rule exists.
            IList<DepositPresentRule> ticketPresents = GetMemberTypeDepositPresentsIntegral(member.TypeNo);
            MemberSetting setting = GetCurrentMemberSetting();
            decimal temp = 0;
            if (setting.EnableDepositPresentIntegral && ticketPresents!=null && ticketPresents.Count>0)
            {
                decimal tempDepositAmount = depositAmount;
                // The part of the deposit that brings the balance up to MemberBaseAmount earns
                // nothing. With a base of 100, a balance of 30 and a deposit of 200, only 200 -
                // (100 - 30) = 130 is counted.
                if (member.Balance < member.MemberBaseAmount)
                {
                    tempDepositAmount = depositAmount - (member.MemberBaseAmount - member.Balance);
                }
                if (ticketPresents.Count > 0)
                {
                    // Mode 0 stacks fixed PresentAmount values through the recursive overload; any
                    // other mode applies one rate to the whole counted amount.
                    if (setting.DepositPresentIntegralMode == 0)
                    {
                        temp=CalculatePresentIntegral(ticketPresents, tempDepositAmount);
                    }
                    else
                    {
                        //取最大赠送比例乘以存款金额 
                        var model = ticketPresents.Where(r => r.DepositAmount <= tempDepositAmount).OrderByDescending(r => r.PresentRate).First();
                        // The rate comes from the highest PresentRate among rules whose threshold
                        // the counted amount reaches, not from the largest threshold; a rate of
                        // 0.05 on 130 gives 6.5.
                        temp=model.PresentRate * tempDepositAmount;
                    }
                }
            }
            return temp;

        }
        //  存款送积分规则
        private IList<DepositPresentRule> GetMemberTypeDepositPresentsIntegral(string typeNo)
        {
            IList<DepositPresentRule> rule = new List<DepositPresentRule>();
            return rule;
        }

        /// <summary>
        /// Greedy, recursive stacking: take the rule with the largest threshold not above the
        /// remaining amount, add its PresentAmount, subtract its threshold and repeat on the rest.
        /// With rules 100→10 and 50→4, a deposit of 260 takes 100 (+10), 100 (+10) and 50 (+4),
        /// then stops at 10 with a total of 24.
        /// </summary>
        private decimal CalculatePresentIntegral(IList<DepositPresentRule> rules, decimal depositAmount)
        {
            var models = rules.Where(r => r.DepositAmount <= depositAmount).OrderByDescending(r => r.DepositAmount);
            // When no threshold fits the remaining amount, including a remainder of zero or below,
            // the recursion ends and this step adds 0.
            if (models.Count() > 0)
            {
                decimal temp=0;
                DepositPresentRule model = models.First();
                if (model.DepositAmount > depositAmount)
                {
                    return 0;
                }
                // Subtracting the chosen threshold shrinks the remainder on each step; thresholds
                // must be greater than zero for the walk to reach the empty case.
                depositAmount -= model.DepositAmount;
                temp += model.PresentAmount;
                temp += CalculatePresentIntegral(rules , depositAmount);
                return temp;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same greedy walk as the recursive CalculatePresentIntegral overload, summing
        /// PresentAmount over the largest thresholds that still fit the remaining deposit.
        /// </summary>
        private decimal CalcatuePresentAmount(IList<DepositPresentRule> rules, decimal depositAmount)
        {
            var models = rules.Where(r => r.DepositAmount <= depositAmount).OrderByDescending(r => r.DepositAmount);
            if (models.Count() > 0)
            {
                decimal temp = 0;
                DepositPresentRule model = models.First();
                if (model.DepositAmount > depositAmount)
                {
                    return 0;
                }
                depositAmount -= model.DepositAmount;
                temp += model.PresentAmount;
                temp += CalcatuePresentAmount(rules, depositAmount);
                return temp;
            }
            return 0;
        }
        //存券返券规则
        private IList<DepositPresentRule> GetMemberTypeDepositPresents(string typeNo)
        {
            IList<DepositPresentRule> rule = new List<DepositPresentRule>();
            return rule;
        }
        /// <summary>
        /// Returns the server State for clearing the card of the given member number; an empty
        /// response or an exception gives false.
        /// </summary>
        public bool ClearMemberCard(string memberno)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/ClearMemberCard?memberno={1}", Singleton<AppConfig>.Instance.WebAddress, EncodeQueryValue(memberno));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    return rs.State;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ClearMemberCard发生异常！");
            }
            return false;
        }


        /// <summary>
        /// Returns the parameter as a string, with "0" for every failure and for a blank value, so
        /// callers that parse it as a number get 0 instead of an empty string.
        /// </summary>
        public string GetVipParamenter(string paraNo)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/GetVipParamenter?paraNo={1}", Singleton<AppConfig>.Instance.WebAddress, EncodeQueryValue(paraNo));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State)
                    {
                        if (rs.Data != null)
                        {
                            string param = rs.Data.TryStr();
                            if (string.IsNullOrWhiteSpace(param))
                                return "0";
                            return param;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetVipParamenter发生异常！");
            }
            return "0";
        }
        /// <summary>
        /// Unlike GetVipParamenter, this falls back to an empty string for failures and blank
        /// values, so callers must handle "" before converting the amount.
        /// </summary>
        public string GetCardCuramount(string memberNo)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/GetCardCuramount?memberNo={1}", Singleton<AppConfig>.Instance.WebAddress, EncodeQueryValue(memberNo));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State)
                    {
                        if (rs.Data != null)
                        {
                            string param = rs.Data.TryStr();
                            if (string.IsNullOrWhiteSpace(param))
                                return "";
                            return param;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetCardCuramount发生异常！");
            }
            return "";
        }

        /// <summary>
        /// Unlike the member-type and member searches, an empty plan list from the server is passed
        /// through. Every failure yields a new empty list rather than null, so callers can
        /// enumerate the result directly.
        /// </summary>
        public List<BasicPlanDetailModel> GetCurrentMarketPlan(string memberno, string typeno, string branchno)
        {
            try
            {
                string url = string.Format("{0}/MemberTool/GetCurrentMarketPlan?memberno={1}&typeno={2}&branchno={3}", 
                    Singleton<AppConfig>.Instance.WebAddress, EncodeQueryValue(memberno),EncodeQueryValue(typeno),EncodeQueryValue(branchno));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State && rs.Data != null)
                    {
                        List<BasicPlanDetailModel> memberCardModels = JsonConvert.DeserializeObject<List<BasicPlanDetailModel>>(JsonConvert.SerializeObject(rs.Data));
                        if (memberCardModels != null)
                        {

                            return memberCardModels;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetCurrentMarketPlan发生异常！");
            }
            return new List<BasicPlanDetailModel>();
        }

        public  int GetCurrentPlanUseCount(string memberno, string marketno)
        {
            return 0;
        }
        public int GetCurrentPersonalUseCount(string memberno, string marketno)
        {
            return 0;
        }

        //存款充值提交
        public bool SaveCardRechargeNew(MemberRechargeSubmitModel model, ref string errMsg)
        {
            // errMsg is cleared first, so a false result from an empty response leaves it empty
            // rather than holding an earlier message; this call posts the model without stamping
            // an operator into it.
            try
            {
                errMsg = string.Empty;
                string url = string.Format("{0}/MemberTool/SaveCardRechargeNew", Singleton<AppConfig>.Instance.WebAddress);
                var result = WebHelper.InovkeQueryNew(JsonConvert.SerializeObject(model), url, "post", "application/json");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (!rs.State)
                    {
                        errMsg = rs.Msg;
                    }
                    return rs.State;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SaveCardRechargeNew发生异常！");
                errMsg = ex.Message;
            }
            return false;
        }


        public decimal CalcatuePresentAmountNew(MemberInfo member, decimal depositAmount, out string ticketNo, out decimal point)
        {
            // The out parameters are assigned before the try, so every return path, including the
            // catch, leaves ticketNo empty and point 0 unless a full reply is parsed.
            ticketNo = ""; point = 0;
            try
            {
                string url = string.Format("{0}/MemberTool/CalcatuePresentAmountNew?depositAmount={1}", Singleton<AppConfig>.Instance.WebAddress, depositAmount.ToString(CultureInfo.InvariantCulture));
                var result = WebHelper.InovkeQueryNew("", url, "get", "application/text");
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    APIResult rs = JsonConvert.DeserializeObject<APIResult>(result);
                    if (rs.State)
                    {
                        if (rs.Data != null)
                        {
                            string temp = rs.Data.TryStr();
                            if (!string.IsNullOrWhiteSpace(temp))
                            {
                                // The server packs three values into Data as
                                // "amount;ticketNo;point". A reply such as "50;T01;20" returns 50
                                // with ticketNo "T01" and point 20, and any other number of fields
                                // falls through to 0.
                                string[] arrTemp = temp.Split(';');
                                if (arrTemp != null && arrTemp.Length == 3)
                                {
                                    decimal amount = arrTemp[0].TryDec();
                                    ticketNo = arrTemp[1];
                                    point = arrTemp[2].TryDec();
                                    return amount;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "MemberUnDeposit发生异常！");
            }
            return 0;

        }


    }
}
