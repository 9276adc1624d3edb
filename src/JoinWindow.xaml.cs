using System.Windows;

namespace callaTor
{
    /// <summary>
    /// Offers every line but the current one. OK puts the chosen line in m_selLineId.
    /// </summary>
    public partial class JoinWindow : Window
    {
        public int m_curLineId;
        public int m_selLineId;

        public JoinWindow()
        {
            InitializeComponent();
        }

        // m_curLineId is set after the constructor, so the list is filled when the window loads.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            for (int ln = 1; ln <= MainAppWindow.LineCount; ln++)
            {
                if (ln != m_curLineId)
                    comboBoxLines.Items.Add(ln);
            }
            comboBoxLines.SelectedIndex = 0;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            m_selLineId = (int)comboBoxLines.SelectedItem;
            DialogResult = true;
        }
    }
}
