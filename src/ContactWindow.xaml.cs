/*
 * Binds the list to the shared contact collection, removes the selected contact, posts a call for
 * the double-clicked one's number, and hides instead of closing so the window can be shown again.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace callaTor
{
	/// <summary>
	/// Contacts window class
	/// </summary>
	public partial class ContactWindow : Window
	{
		public ContactWindow()
		{
			InitializeComponent();
			MainListView.DataContext = App.Current.ContData.GetCollection();
		}

		private void MenuItem_RemoveSelected_Click(object sender, RoutedEventArgs e)
		{
			App.Current.ContData.RemoveItem(MainListView.SelectedIndex);
		}

		private void MainListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Make a call
			string addr = App.Current.ContData.GetAddr(MainListView.SelectedIndex);
			// GetAddr returns an empty string when nothing is selected (index -1), so no call is
			// posted.
			if (addr.Length > 0)
			{
				App.Current.MainWindow.PostMakeCallEvent(addr);
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			Hide();
		}
	}
}
