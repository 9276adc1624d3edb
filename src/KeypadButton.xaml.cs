/*
 * Draws a keypad button from two images and changes its look with the mouse. The image-name
 * properties load files into the StandartBrush and PressedBrush resources. The mouse handlers
 * switch MainBorder between those brushes and show or hide a hover overlay on MaskBorder.
 * Releasing the left button restores the standard image and raises Click.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace callaTor
{
    /// <summary>
    /// Interaction logic for KeypadButton.xaml
    /// </summary>
    public partial class KeypadButton : UserControl
    {
        private string m_StandartImageSource;
        
        public string StandartImageSource
        {
            get { return m_StandartImageSource; }
            set
            {
                m_StandartImageSource = value;

                ImageBrush brush = (ImageBrush)Resources["StandartBrush"];
                try
                {
                    brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/" + value));
                }
                catch (Exception ex)
                {
                    // Load errors are shown in a message box instead of reaching the setter's
                    // caller.
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        private string m_PressedImageSource;

        public string PressedImageSource
        {
            get { return m_PressedImageSource; }
            set
            {
                m_PressedImageSource = value;

                ImageBrush brush = (ImageBrush)Resources["PressedBrush"];
                // There is no catch here, so a load error reaches the caller.
                brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/" + value));
            }
        }
        

        public KeypadButton()
        {
            InitializeComponent();
        }
        public event RoutedEventHandler Click;

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MaskBorder.Background = (Brush)Resources["HoverBackground"];

        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MaskBorder.Background = (Brush)Resources["TransparentBrush"];
            // Restores the standard image too, so leaving while pressed drops the pressed look.
            MainBorder.Background = (Brush)Resources["StandartBrush"];

        }

        private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainBorder.Background = (Brush)Resources["PressedBrush"];
        }

        private void UserControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainBorder.Background = (Brush)Resources["StandartBrush"];
            if (Click != null)
            {
                // Passes the mouse event args on as the routed args.
                Click(this, e);
            }
        }
    }
}
