/*
 * Shows marketing plans as clickable labels and reports the clicked plan to the host through
 * lbClickAction. The label's foreground colour also holds its selection state. A click paints the
 * label red, and the hover handlers switch between blue and black only while it is not red.
 */
using EVMETOR.Food.Tools.Models;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EVMETOR.Food.Tools.Views.UC
{
    /// <summary>
    /// UCMarketPlan.xaml 的交互逻辑
    /// </summary>
    public partial class UCMarketPlan : UserControl
    {
        public UCMarketPlan()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 点击营销方案时选中该方案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Label label = sender as Label;
            if (label == null)
                return;
            // Labels whose DataContext is not a BasicPlanDetailModel are ignored, so neither their
            // colour nor the callback changes for them.
            BasicPlanDetailModel plan = label.DataContext as BasicPlanDetailModel;
            if (plan == null)
                return;
            // Red is set before the callback, so IsSelected already reports the label as chosen
            // while the host handles the click.
            label.Foreground = new SolidColorBrush(Colors.Red);
            if (this.lbClickAction != null)
            {
                this.lbClickAction(plan);
            }
        }

        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            Label label = (Label)sender;
            if (label == null)
                return;
            if (IsSelected(label))
                return;
            label.Foreground = new SolidColorBrush(Colors.Blue);
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            Label label = (Label)sender;
            if (label == null)
                return;
            if (IsSelected(label))
                return;
            label.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Compares against Colors.Red exactly; a brush that is not a SolidColorBrush counts as not
        /// selected.
        /// </summary>
        private static bool IsSelected(Label label)
        {
            SolidColorBrush brush = label.Foreground as SolidColorBrush;
            return brush != null && brush.Color == Colors.Red;
        }

        /// <summary>
        /// 当营销方案被点击时触发的委托
        /// </summary>
        /// <param name="plan"></param>
        public delegate void lbClickHandle(BasicPlanDetailModel plan);

        /// <summary>
        /// Public delegate field the host sets to receive clicked plans; while it is null, clicks
        /// only recolour the label.
        /// </summary>
        public lbClickHandle lbClickAction = null;
    }
}
