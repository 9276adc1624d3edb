/*
 * Acts as the application object that owns the program's shared settings, data managers and
 * windows, which other code reaches through the typed Current property. Startup first checks for
 * another running instance. It then loads settings, contacts, history and IM data, creates the
 * video and main windows and blocks on a modal login dialog. Exit saves whichever data managers
 * were created and releases the instance checker. History, IM and contact windows are created on
 * first request and reused afterwards.
 */
using System.Collections.Generic;
using System.Windows;

namespace callaTor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        //single program instance checker
        private SingleProgramInstance m_spi;

        //main window
        private MainAppWindow m_mainAppWnd;
        private HistWindow m_histWnd;
        private IMWindow m_imWnd;
        private ContactWindow m_contWnd;
        private VideoWindow m_videoWnd;

        //data
        private LocalSettings m_localSetings;
        private HistDataMgr m_histDataMgr;
        private ContactDataMgr m_contDataMgr;
        private IMDataMgr m_imDataMgr;

        //singleton
        public static new App Current
        {
            // Casts the base Application.Current so callers reach these fields and properties
            // without casting themselves.
            get { return (App)Application.Current; }
        }

        //properties
        public LocalSettings LSettings
        {
            get { return m_localSetings; }
        }

        public HistDataMgr   HistData
        {
            get { return m_histDataMgr; }
        }

        public ContactDataMgr ContData
        {
            get { return m_contDataMgr; }
        }

        public IMDataMgr IMData
        {
            get { return m_imDataMgr; }
        }

        /// <summary>
        /// Hides the base Application.MainWindow, so through an App reference this returns the
        /// window created during startup.
        /// </summary>
        public MainAppWindow MainWindow
        {
            get { return m_mainAppWnd; }
        }

        public VideoWindow VideoWindow
        {
            get { return m_videoWnd; }
        }

        public IMWindow IMWindow
        {
            get { return m_imWnd; }
        }

        public HistWindow HistWindow
        {
            get { return m_histWnd; }
        }

        public ContactWindow ContWindow
        {
            get { return m_contWnd; }
        }

        //application startup
        private void App_Startup(object sender, StartupEventArgs e)
        {

            //detect separate program instances (could be actually two different versions of the program), global scope
            m_spi = new SingleProgramInstance("Global\\callaTor{B315D0B5-C7E1-47B6-8359-6F226D4972B1}");
            // Quits before any data is loaded, which leaves the data fields null; App_Exit checks
            // for that.
            if (!m_spi.IsSingleInstance)
            {
                MessageBox.Show("Another instance of the program running", "callaTor");
                m_spi.RaiseOtherProcess();
                Shutdown();
                return;
            }

            //load local settings, do not change order
            m_localSetings = new LocalSettings();
            m_localSetings.Load();

            //load contacts
            m_contDataMgr = new ContactDataMgr();
            m_contDataMgr.Load();

            //load history
            m_histDataMgr = new HistDataMgr();
            m_histDataMgr.Load();

            //load im
            m_imDataMgr = new IMDataMgr();
            m_imDataMgr.Load();

            //create windows
            m_videoWnd = new VideoWindow();
            m_mainAppWnd = new MainAppWindow();

            //show login window
            LoginWindow loginWnd = new LoginWindow();
            // ShowDialog blocks until the login window closes; a null or false result is treated
            // as cancellation.
            bool? loginWndRes = loginWnd.ShowDialog();

            //if login was not confirmed - user cancelled;
            //in this case exit immediately without saving data
            if (loginWndRes == null || !loginWndRes.GetValueOrDefault())
            {
                Shutdown();
                return;
            }

            //save opened settings
            m_localSetings.Save();
        }

        //application exit, save local data
        private void App_Exit(object sender, ExitEventArgs e)
        {
            // Each manager is saved only if it was created, since the early shutdown paths in
            // startup may leave them null.
            if (m_localSetings != null) m_localSetings.Save();
            if (m_histDataMgr  != null) m_histDataMgr.Save();
            if (m_contDataMgr  != null) m_contDataMgr.Save();
            if (m_imDataMgr    != null) m_imDataMgr.Save();
            // Disposed last, after all data has been written.
            m_spi.Dispose();
        }

        public void ShowHist()
        {
            // Created on the first call and reused on later calls, so repeated requests show the
            // same window.
            if (m_histWnd == null) m_histWnd = new HistWindow();
            m_histWnd.Show();
        }

        public void ShowIM()
        {
            if (m_imWnd == null) m_imWnd = new IMWindow();
            m_imWnd.Show();
        }

        public void ShowContacts()
        {
            if (m_contWnd == null) m_contWnd = new ContactWindow();
            m_contWnd.Show();
        }

        public void ShowVideo()
        {
            // There is no null check here; this relies on startup having already created the video
            // window.
            m_videoWnd.Show();
        }
    }
}
