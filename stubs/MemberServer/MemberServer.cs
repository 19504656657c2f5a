/*
 * Stand-in for the member web service that the tool reaches at AppConfig.WebAddress. It answers
 * GET and POST on /MemberTool/<name> and /MemberData/<name> in the service's envelope
 * {State, Code, Msg, Data}, doing the work on data held in memory and loaded at start from a seed
 * file: operators and their menus, member types, members, the member setting, VIP parameters,
 * present rules and market plans. Deposits are kept as records so the last one can be taken back.
 * Only the endpoints the tool calls are served; amounts keep two decimals.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MemberServer
{
    public class MemberServer : IDisposable
    {
        const string Amounts = "0123456789.-";
        const string AmountCipher = "QWERTYUIOPAS";

        readonly JObject _data;
        readonly HttpListener _listener = new HttpListener();

        public MemberServer(string seedFile)
        {
            using (var reader = new JsonTextReader(new StreamReader(seedFile)) { FloatParseHandling = FloatParseHandling.Decimal })
            {
                _data = JObject.Load(reader);
            }
        }

        JArray Members => (JArray)_data["members"];
        JArray Deposits => (JArray)_data["deposits"];

        public void Start(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                JToken body = null;
                using (var reader = new JsonTextReader(new StreamReader(context.Request.InputStream, Encoding.UTF8)) { FloatParseHandling = FloatParseHandling.Decimal })
                {
                    if (context.Request.HasEntityBody)
                        body = JToken.Load(reader);
                }
                object reply;
                try
                {
                    reply = Answer(context.Request.Url.AbsolutePath.Split('/').Last(), context.Request.QueryString, body);
                }
                catch (Exception ex)
                {
                    reply = Fail(ex.Message);
                }
                byte[] bytes = new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(reply));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        object Answer(string name, NameValueCollection query, JToken body)
        {
            switch (name)
            {
                case "ValidateUserLogin":
                    return _data["operators"].Any(o => (string)o["Id"] == query["operid"] && (string)o["Password"] == query["pwd"])
                        ? Ok(null) : Fail("用户名或密码不正确！");
                case "GetUserPermissions":
                    return Found(_data["menus"][query["operid"]], "没有该操作员的权限");
                case "GetMemberTypes":
                    return Ok(_data["memberTypes"]);
                case "FindMembers":
                    return Ok(new JArray(FindMembers(body)));
                case "GetMemberByNo":
                    return Found(Member(query["memberNo"]), "找不到该会员");
                case "SetMemberCardState":
                    return SetCard(Member(query["memberNo"]), "I", "已制卡", query["cardno"]);
                case "ClearMemberCard":
                    return SetCard(Member(query["memberno"]), "N", "未制卡", null);
                case "SaveMemberLog":
                    ((JArray)_data["memberLogs"]).Add(body);
                    return Ok(null);
                case "GetCurrentMemberSetting":
                    return Ok(_data["memberSetting"]);
                case "GetVipParamenter":
                    return Ok(_data["vipParameters"][query["paraNo"]]);
                case "SendMemberCard":
                    return SendCard(Member((string)body["Member"]["No"]), (decimal)body["SendAmt"] + (decimal)body["PresentAmt"]);
                case "MemberDeposit":
                    return Deposit(Member((string)body["Member"]["No"]), (decimal)body["RechargeAmount"], (decimal)body["RealAmount"],
                        (string)body["PayMode"], (string)body["Remark"], (string)body["OperId"]);
                case "SaveCardRechargeNew":
                    return Deposit(Member((string)body["CurrentMember"]["No"]), (decimal)body["RechargeMoney"], (decimal)body["RealPayMoney"],
                        (string)body["PayModeNo"], (string)body["Memo"], (string)body["OperID"]);
                case "GetLastDepositRecord":
                    return Ok(LastDeposit(Member(query["memberNo"])));
                case "MemberUnDeposit":
                    return UnDeposit((int)body["FlowId"]);
                case "CalcatuePresentAmount":
                    return Ok(PresentRules(Amount(query["depositAmount"])).Sum(r => (decimal)r["PresentAmount"]));
                case "CalcatuePresentAmountNew":
                    var rules = PresentRules(Amount(query["depositAmount"]));
                    return Ok(string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", rules.Sum(r => (decimal)r["PresentAmount"]),
                        rules.Select(r => (string)r["TicketNo"]).FirstOrDefault(), rules.Sum(r => (decimal)r["PresentPoint"])));
                case "GetCurrentMarketPlan":
                    return Ok(new JArray(MarketPlans(query["typeno"])));
                case "GetCardCuramount":
                    var member = Member(query["memberNo"]);
                    return member == null ? Fail("找不到该会员") : Ok(EncryptAmount((decimal)member["Balance"]));
                case "MemberEncryptForVip":
                    return Ok(EncryptAmount(Amount(query["sourceValue"])));
                case "MemberDecryptForVip":
                    return Ok(DecryptAmount(query["sourceValue"]));
            }
            return Fail("不支持的请求:" + name);
        }

        static object Ok(object data)
        {
            return new { State = true, Code = "0", Msg = "成功", Data = data };
        }

        static object Fail(string msg)
        {
            return new { State = false, Code = "1", Msg = msg, Data = (object)null };
        }

        static object Found(JToken data, string notFound)
        {
            return data == null ? Fail(notFound) : Ok(data);
        }

        static decimal Amount(string text)
        {
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        static decimal Money(decimal amount)
        {
            return decimal.Parse(amount.ToString("0.00", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// By member number, else by card number (a DC card's serial is kept as its card number).
        /// </summary>
        JObject Member(string no)
        {
            return (JObject)(Members.FirstOrDefault(m => (string)m["No"] == no) ?? Members.FirstOrDefault(m => (string)m["CardNo"] == no));
        }

        static IEnumerable<JToken> Flatten(IEnumerable<JToken> types)
        {
            return types.SelectMany(t => new[] { t }.Concat(Flatten(t["Children"] ?? new JArray())));
        }

        /// <summary>
        /// No matches the member or card number, Phone the phone, TypeNo the type and its
        /// subtypes; Status "0" takes every card flag, else the flag N, I or Y it names.
        /// </summary>
        IEnumerable<JToken> FindMembers(JToken condition)
        {
            string no = (string)condition["No"], phone = (string)condition["Phone"], typeNo = (string)condition["TypeNo"], status = (string)condition["Status"];
            var type = Flatten(_data["memberTypes"]).FirstOrDefault(t => (string)t["No"] == typeNo);
            var typeNos = type == null ? null : Flatten(new[] { type }).Select(t => (string)t["No"]).ToList();
            return Members.Where(m => (string.IsNullOrEmpty(no) || ((string)m["No"]).Contains(no) || ((string)m["CardNo"] ?? "").Contains(no))
                && (string.IsNullOrEmpty(phone) || ((string)m["Phone"] ?? "").Contains(phone))
                && (string.IsNullOrEmpty(typeNo) || (typeNos != null && typeNos.Contains((string)m["TypeNo"])))
                && (string.IsNullOrEmpty(status) || status == "0" || (string)m["CardFlag"] == status));
        }

        static object SetCard(JObject member, string flag, string state, string cardNo)
        {
            if (member == null)
                return Fail("找不到该会员");
            member["CardFlag"] = flag;
            member["CardState"] = state;
            if (!string.IsNullOrEmpty(cardNo))
                member["CardNo"] = cardNo;
            return Ok(null);
        }

        static object SendCard(JObject member, decimal amount)
        {
            if (member == null)
                return Fail("找不到该会员");
            if ((string)member["CardFlag"] == "Y")
                return Fail("会员已发卡,不能重复发卡!");
            member["CardFlag"] = "Y";
            member["CardState"] = "已发卡";
            member["Balance"] = Money((decimal)member["Balance"] + amount);
            return Ok(null);
        }

        object Deposit(JObject member, decimal amount, decimal realAmount, string payMode, string remark, string operId)
        {
            if (member == null)
                return Fail("找不到该会员");
            member["Balance"] = Money((decimal)member["Balance"] + amount);
            Deposits.Add(new JObject
            {
                ["FlowId"] = Deposits.Count + 1,
                ["MemberNo"] = member["No"],
                ["CardNo"] = member["CardNo"],
                ["DepositAmount"] = Money(amount),
                ["RealAmount"] = Money(realAmount),
                ["PayModeNo"] = payMode,
                ["OperId"] = operId,
                ["OperDate"] = DateTime.Now,
                ["Remark"] = remark,
                ["FlowNo_UUID"] = Guid.NewGuid().ToString("N"),
                ["Reversed"] = false,
            });
            return Ok(null);
        }

        /// <summary>
        /// The member's last deposit not yet taken back; its CurrentBalance is the balance once it
        /// is taken back.
        /// </summary>
        JObject LastDeposit(JObject member)
        {
            var last = member == null ? null : (JObject)Deposits.LastOrDefault(d => (string)d["MemberNo"] == (string)member["No"]);
            if (last == null || (bool)last["Reversed"])
                return null;
            var record = (JObject)last.DeepClone();
            record["CurrentBalance"] = Money((decimal)member["Balance"] - (decimal)last["DepositAmount"]);
            return record;
        }

        object UnDeposit(int flowId)
        {
            var record = Deposits.FirstOrDefault(d => (int)d["FlowId"] == flowId);
            var member = record == null ? null : Member((string)record["MemberNo"]);
            var last = LastDeposit(member);
            if (last == null || (int)last["FlowId"] != flowId)
                return Fail("该笔充值已反充值或不是会员的最后一笔充值!");
            member["Balance"] = last["CurrentBalance"];
            record["Reversed"] = true;
            return Ok(null);
        }

        /// <summary>
        /// Rules taken over and over, the largest that the amount left still reaches first.
        /// </summary>
        List<JToken> PresentRules(decimal amount)
        {
            var rules = _data["presentRules"].OrderByDescending(r => (decimal)r["DepositAmount"]).ToList();
            var taken = new List<JToken>();
            JToken rule;
            while ((rule = rules.FirstOrDefault(r => (decimal)r["DepositAmount"] > 0 && (decimal)r["DepositAmount"] <= amount)) != null)
            {
                taken.Add(rule);
                amount -= (decimal)rule["DepositAmount"];
            }
            return taken;
        }

        /// <summary>
        /// Plans for the member's type or for every type, with both rewards always set.
        /// </summary>
        IEnumerable<JToken> MarketPlans(string typeNo)
        {
            foreach (JObject plan in _data["marketPlans"].Where(p => string.IsNullOrEmpty((string)p["TypeNo"]) || (string)p["TypeNo"] == typeNo))
            {
                var copy = (JObject)plan.DeepClone();
                copy["PresentAmount"] = (decimal?)plan["PresentAmount"] ?? 0m;
                copy["PresentScore"] = (int?)plan["PresentScore"] ?? 0;
                yield return copy;
            }
        }

        /// <summary>
        /// Each character of the amount written with two decimals moves by its position onto a
        /// letter. DecryptAmount undoes it and writes the amount as the tool shows a balance that
        /// came through JSON (a number, so 890.0 or 890.25), for MemberRecharge compares the two.
        /// </summary>
        static string EncryptAmount(decimal amount)
        {
            string text = amount.ToString("0.00", CultureInfo.InvariantCulture);
            return new string(text.Select((c, i) => AmountCipher[(Amounts.IndexOf(c) + i) % Amounts.Length]).ToArray());
        }

        static string DecryptAmount(string text)
        {
            var plain = new string(text.Select((c, i) => Amounts[(AmountCipher.IndexOf(c) + Amounts.Length * 2 - i % Amounts.Length) % Amounts.Length]).ToArray());
            return Amount(plain).ToString("0.0#", CultureInfo.InvariantCulture);
        }
    }
}
