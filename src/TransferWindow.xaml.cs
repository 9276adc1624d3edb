using System.Windows;

namespace callaTor
{
    /// <summary>
    /// Asks for one line of text in textBoxAddr: the transfer destination, or a contact's name.
    /// Cancel has IsCancel set, so it closes the dialog with DialogResult false.
    /// </summary>
    public partial class TransferWindow : Window
    {
        public TransferWindow(Window owner) : this("Transfer", "Transfer the call to:")
        {
            Owner = owner;
        }

        public TransferWindow(string title, string prompt)
        {
            InitializeComponent();

            Title = title;
            textBlockPrompt.Text = prompt;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog.
            DialogResult = true;
        }
    }
}
