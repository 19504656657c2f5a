/*
 * Backs the member list view with a query condition, filter choices and the result collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EVMETOR.Food.Tools.ViewModels
{
    public class MemberDataViewModel : BaseViewModel
    {
        public MemberQueryModel Condiction { get; set; }

        public IList<MemberType> Types { get; set; }

        public IList<object> Status { get; set; }

        private ObservableCollection<MemberInfo> _members = null;
        public ObservableCollection<MemberInfo> Members
        {
            get { return _members; }
            // Raising PropertyChanged here means replacing the whole result set refreshes the
            // bound list.
            set
            {
                this._members = value;
                this.OnPropertyChanged("Members");
            }
        }



        public MemberDataViewModel()
        {
            // Status "0" matches the 全部 entry of the list below, so the status filter starts on
            // 全部.
            this.Condiction = new MemberQueryModel()
            {
                Status = "0",
            };
            this.Status = new List<object>(){
                new{Key="0",Value="全部"},
                new{Key="N",Value="未制卡"},
                new{Key="I",Value="已制卡"},
                new{Key="Y",Value="已发卡"},
            };

            this.Members = new ObservableCollection<MemberInfo>();
        }
    }
}
