/*
 * Calls the program's MemberService and UserService against the member service that the TestServer
 * base starts from seed.json. xUnit builds a new test class instance for each test, so each test
 * gets its own server loaded from that seed. Expected balances, presents and flags come from the
 * seed data. The tests chain a job with a read-back, such as a recharge followed by GetMemberByNo,
 * to check the stored effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.Models;
using EVMETOR.Food.Tools.Utils;
using EVMETOR.Food.Tools.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace EVMETOR.Food.Tools.Tests
{
    /// <summary>
    /// The jobs through the program's services, against the member service stand-in with fresh
    /// seed data for each test.
    /// </summary>
    public class MemberJobTests : TestServer
    {
        readonly IMemberService _service = new MemberService();

        [Fact]
        public void Login_checks_the_password_and_gives_the_operators_menus()
        {
            IUserService users = new UserService();
            // A successful login returns a message string rather than a bool, and a wrong password
            // returns the failure text.
            Assert.Equal("成功", users.ValidateUserLogin(new LoginModel { UserName = "1001", Password = "123456" }));
            Assert.Equal("用户名或密码不正确！", users.ValidateUserLogin(new LoginModel { UserName = "1001", Password = "1001" }));
            Assert.Contains(users.GetUserPermissions("1001"), m => m.Url == "EVMETOR.Food.Tools.Views.MemberRechargeNew");
            // An unknown operator gets null rather than an empty menu list.
            Assert.Null(users.GetUserPermissions("9999"));
        }

        [Fact]
        public void FindMembers_filters_by_type_and_its_subtypes_card_flag_and_phone()
        {
            Assert.Equal(new[] { "M0002", "M0003" }, Numbers(new MemberQueryModel { TypeNo = "02", Status = "0" }));
            Assert.Equal(new[] { "M0003", "M0004" }, Numbers(new MemberQueryModel { Status = "Y" }));
            // With no match, FindMembers returns null rather than an empty list, and Numbers would
            // throw on that.
            Assert.Null(_service.FindMembers(new MemberQueryModel { Phone = "139", Status = "N" }));
        }

        string[] Numbers(MemberQueryModel condiction)
        {
            return _service.FindMembers(condiction).Select(m => m.No).ToArray();
        }

        [Fact]
        public void A_made_card_is_found_by_the_card_number_it_was_made_with()
        {
            var member = _service.GetMemberByNo("M0001");
            // After SetMemberCardState records CardNo, GetMemberByNo accepts the card number in
            // place of the member number and shows card flag I.
            member.CardNo = "2882400001";
            Assert.True(_service.SetMemberCardState(member));

            var made = _service.GetMemberByNo("2882400001");
            Assert.Equal("M0001", made.No);
            Assert.Equal("I", made.CardFlag);
        }

        [Fact]
        public void Recharge_adds_the_present_and_the_card_amount_matches_the_balance()
        {
            var member = _service.GetMemberByNo("M0003");
            // For a 600 recharge the seed's plan gives a present of 90, so 690 is sent and the
            // balance goes from 200 to 890.
            var present = _service.CalcatuePresentAmount(member, 600);
            Assert.Equal(90m, present);
            string errMsg = "";
            var model = new MemberRechargeViewModel { Member = member, RealAmount = 600, RechargeAmount = 600 + present, PayMode = "RMB" };
            Assert.True(_service.MemberDeposit(model, ref errMsg), errMsg);

            var balance = _service.GetMemberByNo("M0003").Balance;
            Assert.Equal(890m, balance);
            // MemberRecharge compares the shown balance with the card amount as text.
            Assert.Equal(balance.ToString(), SIEncrypt.DecryptAmount(_service.GetCardCuramount("M0003")).ToString());
        }

        [Fact]
        public void New_recharge_adds_the_recharge_money()
        {
            var member = _service.GetMemberByNo("M0003");
            var model = new MemberRechargeSubmitModel { CurrentMember = member, RealPayMoney = 100, RechargeMoney = 110, PresentMoney = 10, PayModeNo = "RMB", OperID = "1001" };
            string errMsg = "";
            // Mono cannot load BasicPlanDetailModel's WPF Brush, so the unset CurrentPlan is left
            // out of the request instead of having Json.NET reflect over its type.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ContractResolver = new WithoutPlanResolver() };
            try
            {
                Assert.True(_service.SaveCardRechargeNew(model, ref errMsg), errMsg);
            }
            finally
            {
                // DefaultSettings is global to Json.NET, so it is reset even if the call throws,
                // which keeps later requests in other tests serialized normally.
                JsonConvert.DefaultSettings = null;
            }
            // The balance of 200 plus the RechargeMoney of 110 gives 310; PresentMoney is not
            // added on top.
            Assert.Equal(310m, _service.GetMemberByNo("M0003").Balance);
        }

        class WithoutPlanResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Removes every property typed BasicPlanDetailModel from every serialized type,
                // and CurrentPlan is one of them.
                return base.CreateProperties(type, memberSerialization).Where(p => p.PropertyType != typeof(BasicPlanDetailModel)).ToList();
            }
        }

        [Fact]
        public void The_last_recharge_is_taken_back_once()
        {
            string errMsg = "";
            _service.MemberDeposit(new MemberRechargeViewModel { Member = _service.GetMemberByNo("M0003"), RealAmount = 100, RechargeAmount = 110 }, ref errMsg);
            var record = _service.GetLastDepositRecord("M0003");
            // The record holds the 110 deposited, and its CurrentBalance is 200, the balance the
            // member returns to after the reversal.
            Assert.Equal(110m, record.DepositAmount);
            Assert.Equal(200m, record.CurrentBalance);

            Assert.True(_service.MemberUnDeposit(record, ref errMsg), errMsg);
            Assert.Equal(200m, _service.GetMemberByNo("M0003").Balance);
            // Once reversed, the deposit is no longer the last record, so reversing the same
            // record again is refused.
            Assert.Null(_service.GetLastDepositRecord("M0003"));
            Assert.False(_service.MemberUnDeposit(record, ref errMsg));
            Assert.Equal("该笔充值已反充值或不是会员的最后一笔充值!", errMsg);
        }

        [Fact]
        public void Clearing_a_chip_leaves_the_member_without_a_card()
        {
            Assert.True(_service.ClearMemberCard("M0002"));
            Assert.Equal("N", _service.GetMemberByNo("M0002").CardFlag);
            // The clearing log is saved by its own call and is not written by ClearMemberCard.
            Assert.True(_service.SaveMemberLog(new MemberLog { MemberNo = "M0002", Matter = "清除芯片" }));
        }

        [Fact]
        public void Issuing_a_made_card_puts_the_amounts_on_it_once()
        {
            Assert.Equal("1", _service.GetVipParamenter("send_out_card"));
            var member = _service.GetMemberByNo("M0002");
            string ticketNo;
            decimal point;
            // For the member's default amount, the new calculation returns a present of 20 and,
            // through its out parameters, ticket T100 and 20 points.
            var present = _service.CalcatuePresentAmountNew(member, member.DefaultAmount, out ticketNo, out point);
            Assert.Equal(20m, present);
            Assert.Equal("T100", ticketNo);
            Assert.Equal(20m, point);
            var model = new SendMemberCardModel { Member = member, SendAmt = member.DefaultAmount, RechargeAmt = member.DefaultAmount, PresentAmt = present };
            string errMsg = "";
            Assert.True(_service.SendMemberCard(model, ref errMsg), errMsg);

            var issued = _service.GetMemberByNo("M0002");
            Assert.Equal("Y", issued.CardFlag);
            Assert.Equal(220m, issued.Balance);
            // Issuing sets flag Y and credits the amounts to 220, and a second issue for the same
            // member is refused with the already-issued message.
            Assert.False(_service.SendMemberCard(model, ref errMsg));
            Assert.Equal("会员已发卡,不能重复发卡!", errMsg);
        }
    }
}
