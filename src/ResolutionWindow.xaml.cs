/*
 * Shows one ResolutionCell per entry of Utils.getResolutionTable in Panel and keeps the chosen
 * cell's zero-based position in _tag. When a cell is picked it calls RaisePropertyChanged, which
 * stores the position and has every cell refresh its state. Pressing OK writes the choice back to
 * ServerController.Instance._resolutionIndex, runs the optional constructor delegate on the
 * dispatcher, then closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelleLio.Controls;

namespace VelleLio
{
    /// <summary>
    /// ResolutionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ResolutionWindow : Window
    {
        /// <summary>
        /// Zero-based cell position; _resolutionIndex in ServerController is one-based, so the two
        /// always differ by one.
        /// </summary>
        private int _tag;
        private delegate void ChangedDelegate(int tag);
        private ServerController _serverInstance;
        private Delegate _del;
        /// <summary>
        /// del is invoked with no arguments after OK, so it must take no parameters.
        /// </summary>
        public ResolutionWindow(Delegate del = null)
        {
            InitializeComponent();
            this._serverInstance = ServerController.Instance;
            this._del = del;
            InitUI();
        }

        public void InitUI()
        {
            this.Panel.Children.Clear();
            ShowInTaskbar = false;
            
            String[] resolDatas = Utils.getResolutionTable();
            for (int i = 0; i < resolDatas.Length; i++)
            {
                ResolutionCell cell = new ResolutionCell();
                String resolData = resolDatas[i];
                // The 9999x9999 entry is labelled 全屏显示 (full screen) instead of its numbers; its
                // tag is still its position i.
                if (resolData == "9999x9999") {
                    resolData = "全屏显示";
                }
                cell.SetText(resolData);
                cell.SetTag(i);
                cell.SetChecked(new ChangedDelegate(RaisePropertyChanged));
                this.Panel.Children.Add(cell);
            }
            // Converts the stored one-based index to a cell position, e.g. _resolutionIndex 3
            // selects the third cell, tag 2; this runs after the loop so RefreshState finds every
            // cell.
            this._tag = this._serverInstance._resolutionIndex - 1;
            RefreshState();
        }

        private void RaisePropertyChanged(int tag)
        {
            this._tag = tag;
            RefreshState();
        }

        /// <summary>
        /// Hands the current _tag to each child's ChangeState; the cast means every child of Panel
        /// must be a ResolutionCell.
        /// </summary>
        private void RefreshState()
        {
            int length = this.Panel.Children.Count;
            UIElementCollection children = this.Panel.Children;
            for (int i = 0; i < length; i++)
            {
                ResolutionCell cell = (ResolutionCell)children[i];
                cell.ChangeState(this._tag);
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not held, so that exception is ignored.
                DragMove();
            }
            catch { }
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Stores the choice one-based again, e.g. tag 2 becomes index 3, before the callback
            // runs so the callback sees the new value.
            this._serverInstance._resolutionIndex = this._tag + 1;
            if (this._del != null)
            {
                Dispatcher.Invoke(this._del);
            }
            Close();
        }
    }
}
