/*
 * Describes one deposit rule: a threshold DepositAmount and the PresentAmount or PresentRate
 * granted once a deposit reaches it.
 */
namespace EVMETOR.Food.Tools.Business
{
    public class DepositPresentRule
    {
        public int RuleId { get; set; }

        public string TypeNo { get; set; }

        public decimal DepositAmount { get; set; }

        public decimal PresentAmount { get; set; }

        public decimal PresentRate { get; set; }
    }
}
