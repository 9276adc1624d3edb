/*
 * Shows the call history from App.Current.HistData and acts on the selected row. Each handler
 * passes MainListView.SelectedIndex to the history manager. The address it returns is either added
 * to contacts or sent to the main window as a call request. Closing only hides the window, so the
 * same instance and its binding are reused.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace callaTor
{
	/// <summary>
	/// Call history window class
	/// </summary>
	public partial class HistWindow : Window
	{
		public HistWindow()
		{
			InitializeComponent();
			// Bound straight to the manager's collection, so new calls appear without a reload.
			MainListView.DataContext = App.Current.HistData.GetCollection();
		}

		private void MenuItem_AddToContacts_Click(object sender, RoutedEventArgs e)
		{
			string addr = App.Current.HistData.GetAddr(MainListView.SelectedIndex);
			// An empty address is skipped, so nothing is added.
			if (addr.Length > 0)
			{
				App.Current.ContData.Add(addr);
			}
		}

		private void MenuItem_RemoveSelected_Click(object sender, RoutedEventArgs e)
		{
			App.Current.HistData.RemoveItem(MainListView.SelectedIndex);
		}

		private void MenuItem_ClearHist_Click(object sender, RoutedEventArgs e)
		{
			// Only a Yes answer clears the history.
			if (MessageBox.Show("Confirm history clearing?", "callaTor", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				return;
			App.Current.HistData.RemoveAll();
		}

		private void MainListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Make a call
			string addr = App.Current.HistData.GetAddr(MainListView.SelectedIndex);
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
