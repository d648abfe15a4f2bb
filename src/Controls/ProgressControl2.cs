using System.Windows.Controls;

namespace VelleLio.Controls
{
    /// <summary>
    /// The download and unzip bar of the main window; Minimum, Maximum and Value are the
    /// ProgressBar's own.
    /// </summary>
    public class ProgressControl2 : ProgressBar
    {
    }
}
