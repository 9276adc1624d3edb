/*
 * Provides a clickable line selector that shows a caption, a border while a call is established
 * and a fill marking the current line. Mouse handlers swap the background brush for hover, press
 * and rest states, and releasing the left button raises Click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace callaTor
{
    /// <summary>
    /// Interaction logic for LineButton.xaml
    /// </summary>
    public partial class LineButton : UserControl
    {
        private bool m_IsLineCurrent;

        public LineButton()
        {
            InitializeComponent();
        }

        public string   Caption
        {
            get { return LineNameTextBlock.Text; }
            set { LineNameTextBlock.Text = value;}
        }

        public bool     IsCallEstablished
        {
            // The border's visibility is the only stored state, so the getter reads it back rather
            // than a field.
            get { return EstablishedCallBorder.Visibility == Visibility.Visible; }
            set { EstablishedCallBorder.Visibility = value ? Visibility.Visible : Visibility.Collapsed;}
        }

        public bool     IsLineCurrent
        {
            get { return m_IsLineCurrent;  }
            set 
            { 
                m_IsLineCurrent = value;
                // Picks one of two brushes from the control's resources; the field keeps the value
                // for the getter.
                IsCurrentIndicator.Fill = (Brush)Resources[value ? "IndicatorCurBrush" : "IndicatorDefBrush"];
            }
        }

        public event RoutedEventHandler Click;

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            ButtonBackgroundMaskBorder.Background = (Brush)Resources["HoverBackground"];
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            ButtonBackgroundMaskBorder.Background = (Brush)Resources["TransparentBackground"];
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
             ButtonBackgroundMaskBorder.Background = (Brush)Resources["PressedBackground"];
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
             ButtonBackgroundMaskBorder.Background = (Brush)Resources["TransparentBackground"];
             // No press is tracked, so any left-button release over the control raises Click,
             // passing the mouse event arguments.
             if (Click != null) Click(this, e);
        }
    }
}
