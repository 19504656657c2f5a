/*
 * Checks that amount decoding and service calls fail without throwing. A blank card amount decodes
 * to zero with no request made. Calls to a port where nothing listens return null, false, a zero
 * limit or a message starting with the call-failed prefix.
 */
using EVMETOR.Core;
using EVMETOR.Food.Tools.Business;
using EVMETOR.Food.Tools.Utils;
using EVMETOR.Food.Tools.ViewModels;
using Xunit;

namespace EVMETOR.Food.Tools.Tests
{
    public class ServiceErrorTests
    {
        [Fact]
        public void A_blank_card_balance_is_zero_without_asking_the_service()
        {
            // Without an AppConfig any request would throw, so only the blank check can answer.
            Singleton<AppConfig>.Instance = null;
            Assert.Equal(0m, SIEncrypt.DecryptAmount(" "));
        }

        [Fact]
        public void Calls_to_an_address_where_nothing_listens_come_back_as_null_or_false()
        {
            // FreePort closes its listener before returning, so nothing listens on that port when
            // these calls go out.
            Singleton<AppConfig>.Instance = new AppConfig { WebAddress = "http://127.0.0.1:" + TestServer.FreePort(), CurrentOperator = "1001" };

            IMemberService service = new MemberService();
            Assert.Null(service.GetMemberByNo("M0001"));
            Assert.False(service.ClearMemberCard("M0001"));
            // GetCurrentMemberSetting still returns an object, and its MaxRechargeLimit is 0.
            Assert.Equal(0, service.GetCurrentMemberSetting().MaxRechargeLimit);
            Assert.StartsWith("调用失败：", new UserService().ValidateUserLogin(new LoginModel { UserName = "1001", Password = "1" }));
            string errMsg = "";
            Assert.False(service.MemberUnDeposit(new DepositRecord(), ref errMsg));
            Assert.StartsWith("调用失败：", errMsg);
        }
    }
}
