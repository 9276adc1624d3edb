using System.Windows;
using System.ComponentModel;

namespace callaTor
{
    /// <summary>
    /// The SDK draws the far end's video into this window.
    /// </summary>
    public partial class VideoWindow : Window
    {
        public VideoWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing only hides the window, so the same instance is reused.
            e.Cancel = true;
            Hide();
        }
    }
}
