/*
 * Checks how ShowText builds a plan line from the index, the recharge amount and the first reward
 * that is set.
 */
using EVMETOR.Food.Tools.Models;
using Xunit;

namespace EVMETOR.Food.Tools.Tests
{
    public class BasicPlanDetailModelTests
    {
        [Fact]
        public void ShowText_names_the_index_the_amount_and_only_the_first_reward_that_applies()
        {
            // Only the amount shows although score and other are set. A null or zero amount falls
            // through to score, and zero score falls through to other. An unset index drops its
            // prefix, and an unset recharge prints empty.
            Assert.Equal("2.充值:100.00 赠送金额:10.00",
                new BasicPlanDetailModel { index = 2, RechargeAmount = 100, PresentAmount = 10, PresentScore = 50, other = "券" }.ShowText);
            Assert.Equal("充值:100.00 赠送积分:50.00",
                new BasicPlanDetailModel { RechargeAmount = 100, PresentAmount = null, PresentScore = 50 }.ShowText);
            Assert.Equal("1.充值: 其他:券",
                new BasicPlanDetailModel { index = 1, PresentAmount = 0, PresentScore = 0, other = "券" }.ShowText);
        }
    }
}
