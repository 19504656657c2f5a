/*
 * Backs the card issuing form: the member, the send, present and recharge amounts, points, ticket
 * number and operator. It also holds a fixed gender list built in the constructor.
 */
using System.Collections.ObjectModel;

namespace EVMETOR.Food.Tools.ViewModels
{
    public class SendMemberCardModel
    {
        public MemberInfo Member { get; set; }

        public decimal SendAmt { get; set; }
        public decimal PresentAmt { get; set; }
        public decimal RechargeAmt { get; set; }

        public ObservableCollection<object> Genders { get; set; }

        /// <summary>
        /// 票号
        /// </summary>
        public string ticketNo { get; set; }
        public SendMemberCardModel()
        {
            // The items are anonymous objects, so bindings must use the property paths id and sex.
            // The id is the text 1 or 2, not a number, and the list is rebuilt for each new model.
            Genders = new ObservableCollection<object>()
            {
                new
                {
                    id="1",
                    sex="男"
                },
                new
                {
                    id="2",
                    sex="女"
                }
            };
        }

        public decimal point { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string OperId { get; set; }
    }
}
