/*
 * Supplies the NoticeInfoList that the UCMarketPlan list binds to.
 */
using System.Collections.ObjectModel;

namespace EVMETOR.Food.Tools.ViewModels
{
    public class MarketPlanViewModel : BaseViewModel
    {
        private ObservableCollection<Models.BasicPlanDetailModel> _noticeInfoList = new ObservableCollection<Models.BasicPlanDetailModel>();
        public MarketPlanViewModel()
        { }
        public ObservableCollection<Models.BasicPlanDetailModel> NoticeInfoList
        {
            get
            {
                return _noticeInfoList;
            }
            // Assigning the same instance does nothing, and a new one raises no PropertyChanged,
            // so bound views follow items added to the existing collection but not a replaced
            // collection.
            set
            {
                if (_noticeInfoList != value)
                {
                    this._noticeInfoList = value;
                }
            }
        }

    }
}
