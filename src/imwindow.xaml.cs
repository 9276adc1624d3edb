/*
 * Window that lists the stored instant messages and sends new ones. Its list is bound to the
 * shared IM collection, so edits made through the IM data manager show up without a refresh.
 * Double-clicking an entry asks the main window to call its address. Closing only hides the
 * window, so the same instance can be shown again.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace callaTor
{
    public partial class IMWindow : Window
    {
        public IMWindow()
        {
            InitializeComponent();
            MainListView.DataContext = App.Current.IMData.GetCollection();
        }

        private void MainListView_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void MenuItem_RemoveSelected_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, SelectedIndex is -1, which RemoveItem ignores.
            App.Current.IMData.RemoveItem(MainListView.SelectedIndex);
        }

        private void MenuItem_ClearHist_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Confirm history clearing?", "callaTor", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            App.Current.IMData.RemoveAll();
        }

        private void MainListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string addr = App.Current.IMData.GetAddr(MainListView.SelectedIndex);
            if (addr.Length == 0)
                return;
            App.Current.MainWindow.PostMakeCallEvent(addr);
        }

        private void btnSendTo_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(AddressBox.Text))
            {
                System.Windows.MessageBox.Show("Address box is empty");
                return;
            }

            // MessageBox here is the text box control, which is why the dialog class is written
            // out in full. Whitespace-only text is rejected for the message but not for the
            // address.
            if (string.IsNullOrWhiteSpace(MessageBox.Text))
            {
                System.Windows.MessageBox.Show("Message box is empty");
                return;
            }

            App.Current.IMData.Add(new IMItem(AddressBox.Text, MessageBox.Text, false));
            App.Current.MainWindow.AbtoPhone.SendTextMessage(AddressBox.Text, MessageBox.Text, (int)ACD.MimeType.PT_TEXT_PLAIN);
            MessageBox.Text = string.Empty;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
