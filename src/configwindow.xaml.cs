/*
 * Dialog that edits a phone CConfig passed in by the caller. On load it fills the playback,
 * record, network and video lists from the config's device tables and shows the current values. On
 * OK it writes the controls back into that same object and returns DialogResult true. Cancel
 * returns false and leaves the config untouched, since nothing is written before OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SIPVoipSDK;

namespace callaTor
{
    public partial class ConfigWindow : Window
    {
        protected CConfig m_phoneCfg;

        public ConfigWindow(CConfig phoneCfg, Window owner)
        {
            InitializeComponent();

            m_phoneCfg = phoneCfg;
            Owner = owner;
        }

        private void ConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            int c = m_phoneCfg.PlaybackDeviceCount;
            // Each list is filled by index from 0 up to the count the config reports, and
            // SetDataToControls needs these items in place before it selects anything.
            for (int i = 0; i < c; ++i)
                comboBoxPlayback.Items.Add(m_phoneCfg.PlaybackDevice[i]);

            c = m_phoneCfg.RecordDeviceCount;
            for (int i = 0; i < c; ++i)
                comboBoxRecord.Items.Add(m_phoneCfg.RecordDevice[i]);

            c = m_phoneCfg.NetworkInterfaceCount;
            for (int i = 0; i < c; ++i)
                comboBoxNetwork.Items.Add(m_phoneCfg.NetworkInterface[i]);

            c = m_phoneCfg.VideoDeviceCount;
            for (int i = 0; i < c; ++i)
                comboBoxVideo.Items.Add(m_phoneCfg.VideoDevice[i]);

            SetDataToControls();
        }

        private void SetDataToControls()
        {
            // IndexOf gives -1 when the active value is not among the items, which leaves that
            // combo with no selection.
            comboBoxPlayback.SelectedIndex = comboBoxPlayback.Items.IndexOf(m_phoneCfg.ActivePlaybackDevice);
            comboBoxRecord.SelectedIndex = comboBoxRecord.Items.IndexOf(m_phoneCfg.ActiveRecordDevice);
            comboBoxNetwork.SelectedIndex = comboBoxNetwork.Items.IndexOf(m_phoneCfg.ActiveNetworkInterface);
            comboBoxVideo.SelectedIndex = comboBoxVideo.Items.IndexOf(m_phoneCfg.ActiveVideoDevice);

            STUNBox.Text = m_phoneCfg.StunServer;
            sipPortBox.Text = m_phoneCfg.ListenPort.ToString();
        }

        private void GetDataFromControls()
        {
            m_phoneCfg.StunServer = STUNBox.Text;
            // Empty text is stored as port 0. Any other text parses as an integer, as buttonOK_Click
            // checks that before calling this.
            m_phoneCfg.ListenPort = (sipPortBox.Text == "") ? 0 : Int32.Parse(sipPortBox.Text);

            // A combo with no selection leaves the config's current value unchanged rather than
            // clearing it.
            if (comboBoxPlayback.SelectedItem != null)
                m_phoneCfg.ActivePlaybackDevice = comboBoxPlayback.SelectedItem.ToString();

            if (comboBoxRecord.SelectedItem != null)
                m_phoneCfg.ActiveRecordDevice = comboBoxRecord.SelectedItem.ToString();

            if (comboBoxNetwork.SelectedItem != null)
                m_phoneCfg.ActiveNetworkInterface = comboBoxNetwork.SelectedItem.ToString();

            if (comboBoxVideo.SelectedItem != null)
                m_phoneCfg.ActiveVideoDevice = comboBoxVideo.SelectedItem.ToString();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // A port that is not a number keeps the dialog open and the settings unchanged.
            int port;
            // TryParse also fails on overflow, so text such as 99999999999 is rejected here
            // instead of throwing later in Int32.Parse.
            if (sipPortBox.Text != "" && !Int32.TryParse(sipPortBox.Text, out port))
            {
                MessageBox.Show("The SIP port must be a number.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            GetDataFromControls();
            // Setting DialogResult tells the caller of the dialog whether to use the edited
            // config.
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
