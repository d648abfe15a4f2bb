using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace VelleLio
{
    /// <summary>
    /// A WPF WebBrowser always draws above WPF content, so the account page lives in a borderless
    /// window of its own, owned by the placeholder's window and kept over the placeholder as the
    /// owner moves or resizes.
    /// </summary>
    public class WebBrowserOverlay
    {
        private FrameworkElement _placeholder;
        private Window _owner;
        private Window _overlay;

        public WebBrowser WebBrowser { get; private set; }

        public WebBrowserOverlay(FrameworkElement placeholder, MainWindow_norvefen.OnWebLoginSuccess callback)
        {
            this._placeholder = placeholder;
            this.WebBrowser = new WebBrowser();
            this.WebBrowser.ObjectForScripting = new ScriptingObject(callback);
            this._overlay = new Window();
            this._overlay.WindowStyle = WindowStyle.None;
            this._overlay.ResizeMode = ResizeMode.NoResize;
            this._overlay.ShowInTaskbar = false;
            this._overlay.Content = this.WebBrowser;
            // An owner can be set only once it has been shown, so the overlay waits for the
            // placeholder's window to load.
            this._placeholder.Loaded += delegate
            {
                this._owner = Window.GetWindow(this._placeholder);
                this._owner.LocationChanged += delegate { Reposition(); };
                this._owner.SizeChanged += delegate { Reposition(); };
                this._placeholder.SizeChanged += delegate { Reposition(); };
                this._overlay.Owner = this._owner;
                this._overlay.Show();
                Reposition();
            };
        }

        private void Reposition()
        {
            if (!this._overlay.IsVisible)
            {
                return;
            }
            // PointToScreen gives device pixels; the window is placed in device-independent units.
            Point point = this._placeholder.PointToScreen(new Point(0, 0));
            point = PresentationSource.FromVisual(this._owner).CompositionTarget.TransformFromDevice.Transform(point);
            this._overlay.Left = point.X;
            this._overlay.Top = point.Y;
            this._overlay.Width = this._placeholder.ActualWidth;
            this._overlay.Height = this._placeholder.ActualHeight;
        }
    }

    /// <summary>
    /// The page's window.external: it calls LoginSuccess(json) once the player has logged in.
    /// </summary>
    [ComVisible(true)]
    public class ScriptingObject
    {
        private MainWindow_norvefen.OnWebLoginSuccess _callback;

        public ScriptingObject(MainWindow_norvefen.OnWebLoginSuccess callback)
        {
            this._callback = callback;
        }

        public void LoginSuccess(String json)
        {
            this._callback(json);
        }
    }
}
