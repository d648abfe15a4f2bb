/*
 * Shows install progress in a window whose Value property passes straight through to its Progress
 * element, adding no clamping of its own.
 */
using System.Windows;

namespace VelleLio
{
    /// <summary>
    /// ProgressWindow_norvefen.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressWindow_norvefen : Window
    {
        public ProgressWindow_norvefen()
        {
            // Progress is assigned in this call, so Value must not be used before it runs.
            InitializeComponent();
        }

        /// <summary>
        /// Install progress from 0 to 100.
        /// </summary>
        public double Value
        {
            get
            {
                return this.Progress.Value;
            }
            set
            {
                this.Progress.Value = value;
            }
        }
    }
}
