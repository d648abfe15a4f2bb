using System;
using System.Windows;
using System.Windows.Controls;

namespace VelleLio.Controls
{
    /// <summary>
    /// One resolution choice of ResolutionWindow. A click does not check it by itself: it hands
    /// its index to the window, which then calls ChangeState on every cell.
    /// </summary>
    public class ResolutionCell : RadioButton
    {
        private int _tag;
        private Delegate _del;

        public ResolutionCell()
        {
            this.Margin = new Thickness(10);
        }

        public void SetText(String text)
        {
            this.Content = text;
        }

        public void SetTag(int tag)
        {
            this._tag = tag;
        }

        public void SetChecked(Delegate del)
        {
            this._del = del;
        }

        public void ChangeState(int tag)
        {
            this.IsChecked = tag == this._tag;
        }

        protected override void OnClick()
        {
            if (this._del != null)
            {
                this._del.DynamicInvoke(this._tag);
            }
        }
    }
}
