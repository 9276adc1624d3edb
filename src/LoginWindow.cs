using System;
using System.Linq;
using System.Windows;

using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;

namespace callaTor
{
	/// <summary>
	/// Interaction logic for LoginWindow.xaml
	/// </summary>
	public partial class LoginWindow : Window
	{
		private double ErrorMessagePanelHeight;
		private DoubleAnimation m_da = null;
		private RotateTransform m_rt = null;

		public LoginWindow()
		{
			InitializeComponent();

			App.Current.MainWindow.OnInitializationFinished += MainAppWindow_OnInitializationFinished;
			App.Current.MainWindow.AbtoPhone.OnRegistered += AbtoPhone_OnRegistered;
		}

		// Later ApplyConfig calls raise OnRegistered again, and a closed dialog must not be touched.
		private void Window_Closed(object sender, EventArgs e)
		{
			App.Current.MainWindow.OnInitializationFinished -= MainAppWindow_OnInitializationFinished;
			App.Current.MainWindow.AbtoPhone.OnRegistered -= AbtoPhone_OnRegistered;
		}

		// The answer to PostRegisterPhoneEvent
		void AbtoPhone_OnRegistered(string Msg)
		{
			if (Msg.Contains("Registration success"))
			{
				App.Current.MainWindow.PostAuthentificationSuccessEvent();
			}
			else if (Msg.Contains("Registration failure"))
			{
				// Let the user try again
				this.ShowAnimation(false);
				ErrorMessageTextBlock.Text = Msg;
				this.ShowErrorPanel(true);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The panel is collapsed, and a collapsed element measures as 0, so it is measured
			// once while visible. DesiredSize includes its margin.
			ErrorMessagePanel.Visibility = Visibility.Visible;
			ErrorMessagePanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			ErrorMessagePanelHeight = ErrorMessagePanel.DesiredSize.Height;
			ErrorMessagePanel.Visibility = Visibility.Collapsed;

			var SipAccess = App.Current.LSettings.SipAccess;
			if (SipAccess.RememberMe)
			{
				textBoxUser.Text = SipAccess.User;
				passwordBox.Password = SipAccess.Pass;
				checkBoxRememberMe.IsChecked = true;
			}
		}

		private void buttonSignIn_Click(object sender, RoutedEventArgs e)
		{
			// save the user/pass to local config file
			var SipAccess	= App.Current.LSettings.SipAccess;
			SipAccess.User	= textBoxUser.Text;
			SipAccess.Pass	= passwordBox.Password;
			SipAccess.RememberMe = checkBoxRememberMe.IsChecked.Value;
			// now, show the "settings in progress" animation
			this.ShowAnimation(true);
			// Hide any earlier error before the new attempt, restoring the original height.
			this.ShowErrorPanel(false);

			// try to login
			App.Current.MainWindow.PostRegisterPhoneEvent();
		}

		void MainAppWindow_OnInitializationFinished()
		{
			// main initialization finished. By connectiong via this callback in the
			// constructor we make sure that the main window is created BUT NOT SHOWN!
			// that's what we need...
			this.DialogResult = true;
			// Setting DialogResult is allowed only on a window opened with ShowDialog.
			this.Close();
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void ShowAnimation(bool bShow)
		{
			// lazy loading (WPF is for lazy developers :)
			if (m_da == null)
			{
				// initial loading: do it here because i don't want this to slow down main window creation
				// 3 sec for 360 degrees using IA from 360 to 0 degrees
				m_da = new DoubleAnimation(360, 0, new Duration(TimeSpan.FromSeconds(3)));

				m_rt = new RotateTransform();
				animationImage.RenderTransform = m_rt;
				animationImage.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5); // rotate using the center of the image as reference

				// The angle falls from 360 to 0, so the image turns counterclockwise at 120
				// degrees per second.
				m_da.RepeatBehavior = RepeatBehavior.Forever;

				// The size is taken only on the first show, from the window at that moment.
				AnimationPanel.SetValue(Canvas.LeftProperty, 0.0);
				AnimationPanel.SetValue(Canvas.TopProperty, 0.0);
				// occupy the entire main window
				AnimationPanel.Width = this.ActualWidth;
				AnimationPanel.Height = this.ActualHeight;
			}

			// Passing null to BeginAnimation below removes the rotation rather than pausing it.
			AnimationPanel.Visibility = bShow? Visibility.Visible : Visibility.Hidden;
			// start/stop the animation
			m_rt.BeginAnimation(RotateTransform.AngleProperty, bShow ? m_da : null);
		}

		private void ShowErrorPanel(bool bShow)
		{
			// set the error message panel
			Visibility v = bShow ? Visibility.Visible : Visibility.Collapsed;
			// An unchanged state returns early so each height change stays paired; a second show
			// would otherwise grow the window again.
			if (v == ErrorMessagePanel.Visibility)
				return; // nothing to do

			ErrorMessagePanel.Visibility = v;

			// enlarge window
			this.Height += bShow ? ErrorMessagePanelHeight : -ErrorMessagePanelHeight;
		}

		private void textBoxUser_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Sign in stays disabled until both fields are non-empty; the password handler applies
			// the same rule.
			buttonSignIn.IsEnabled = passwordBox.Password != string.Empty && textBoxUser.Text != string.Empty;
		}

		private void passwordBox_TextChanged(object sender, RoutedEventArgs e)
		{
			buttonSignIn.IsEnabled = passwordBox.Password != string.Empty && textBoxUser.Text != string.Empty;
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(e.Uri.ToString());
			e.Handled = true;
		}
	}
}
