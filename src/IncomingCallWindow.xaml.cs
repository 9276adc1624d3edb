/*
 * Shows a prompt for one call line that either announces an incoming call or confirms an outgoing
 * one, and records the user's choice. The constructor fills the text and images for the chosen
 * mode and greys out the video button when video is unavailable. Each button handler sets the two
 * choice flags and closes the window. The caller then reads the choice through the two getters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace callaTor
{
    public partial class IncomingCallWindow : Window
    {
        /// <summary>
        /// Both flags start false, so closing the window without pressing a button leaves the call
        /// unanswered.
        /// </summary>
        private Boolean m_userAllowsAnswerCall;
        private Boolean m_userAllowsVideoCall;

        /// <summary>
        /// Read this after the window has closed, because only the button handlers set the flag.
        /// </summary>
        public Boolean UserAllowsAnswerCall()
        {
            return m_userAllowsAnswerCall;
        }

        public Boolean UserAllowsVideoCall()
        {
            return m_userAllowsVideoCall;
        }

        public IncomingCallWindow(string from, int lineId, Window owner, bool bOutgoingMode, int isVideoAvailable)
        {
            InitializeComponent();

            Owner = owner;

            LineBlock.Text = String.Format("Line{0}", lineId);
            if ( bOutgoingMode )
            {
                this.Title = "Outgoing call";
                // The caller's address is reduced to its user name, and the buttons are relabelled
                // to start a call rather than answer one.
                AddrBlock.Text = String.Format("'Call to {0}'", HistItem.GetUserNameFromSipUri(from));
                AudioBtn.Content = "Audio Call";
                VideoBtn.Content = "Video Call";
                CancelBtn.Content = "Cancel";
                IncomingCallImage.Visibility = Visibility.Collapsed;
                OutgoingCallImage.Visibility = Visibility.Visible;
            }
            else 
            {
                AddrBlock.Text = String.Format("'{0}' calling.", HistItem.GetUserNameFromSipUri(from));
                IncomingCallImage.Visibility = Visibility.Visible;
                OutgoingCallImage.Visibility = Visibility.Collapsed;
            }

            // Only exactly zero disables video; any other value, including a negative one, leaves
            // the button enabled.
            if (isVideoAvailable == 0 )
            {
                VideoBtn.IsEnabled = false;
                VideoBtn.Foreground = Brushes.Gray;
            }                
        }

        private void AnswerAudiobtn_Click(object sender, RoutedEventArgs e)
        {
            m_userAllowsAnswerCall = true;
            m_userAllowsVideoCall = false;
            Close();
        }

        private void AnswerVideobtn_Click(object sender, RoutedEventArgs e)
        {
            m_userAllowsAnswerCall = true;
            m_userAllowsVideoCall = true;
            Close();
        }

        private void Declinebtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the answer flag is cleared, and that flag alone tells the caller the call was
            // declined.
            m_userAllowsAnswerCall = false;
            Close();
        }
    }
}
