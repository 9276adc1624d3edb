/*
 * Main window of a four-line SIP softphone: it keeps one LineInfo per line, turns CAbtoPhone SDK
 * events into changes to that state, and redraws the controls from the state of whichever line is
 * current. Button handlers call the SDK directly. Call establishment and clearing are recorded
 * only when the SDK reports them. Configuration, registration and post-sign-in work are queued on
 * the Dispatcher through the Post... methods, so callers in other windows return at once. The
 * current line id changes only in AbtoPhone_OnLineSwiched, which saves the address box into the
 * old line before ChageControlsState loads the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SIPVoipSDK;

namespace callaTor
{
    /// <summary>
    /// Interaction logic for MainAppWindow.xaml
    /// </summary>
    public partial class MainAppWindow : Window
    {
        /// <summary>
        /// Per-line call state. One instance exists for each line id 1..LineCount, stored in
        /// m_linesList at index id-1. The SDK handlers write to it, and ChageControlsState reads it
        /// back to redraw the controls when that line is current.
        /// </summary>
        public class LineInfo
        {
            public Dictionary<int, string> m_conn;  // a connection's id is a key ; a connection's caller' sip uri is the value
            public int m_id;                 // 1 ... 4

            /// <summary>
            /// True from MakeCall until the SDK reports the call established or cleared. While it
            /// is set, the line counts as busy and the start button shows as hang-up.
            /// </summary>
            public bool m_bCalling;
            public bool m_bCallEstablished;         // if call established. call status label: "Ready for a call" or "Connected"
            public bool m_bIHangupCall;             // if I want to terminate the call.
            public bool m_bIsOutgoingCall;          // outgoing call or incomming call

            public bool m_bCallHeld;                //  for "Hadl/Retrieve" button
            public bool m_bCallPlayStarted;         //  for "Play"/"Stop Play" button
            public bool m_bCallRecordStarted;       // for "RecStart"/"RecStop" button
            
            public string m_usrInputStr;            // string for DTMF tone
            public DateTime m_callStartTime;        // the time when our call established
            public TimeSpan m_callDuration;         // how long our call lasts

            public string m_StateStr;               // current state string. Used for displayNotifyMsg
            /// <summary>
            /// Kept per line so the address box can be swapped when the current line changes.
            /// AbtoPhone_OnEstablishedConnection replaces it with the remote user name.
            /// </summary>
            public string m_addr;                   // address, or phone number

            /// <summary>
            /// Non-null only while this line's incoming-call dialog is open.
            /// AbtoPhone_OnClearedCall closes the dialog and sets this to null if the caller gives
            /// up first.
            /// </summary>
            public IncomingCallWindow m_incomingCallWnd;    // incoming call window reference
            /// <summary>
            /// Created on first use by startCallDurationTimer. For later calls it is stopped and
            /// restarted rather than replaced.
            /// </summary>
            public System.Windows.Forms.Timer m_callDurationTimer;

            public LineInfo(int id)
            {
                m_id = id;

                m_conn = new Dictionary<int, string>();
                m_bCalling = false;
                m_bCallEstablished = false;
                m_bCallHeld = false;
                m_bCallPlayStarted = false;
                m_bCallRecordStarted = false;
                m_usrInputStr = "";
            }

            /// <summary>
            /// TimeSpan formats as hours, minutes and seconds, so 65 seconds shows as "Call time:
            /// 00:01:05".
            /// </summary>
            public string CallDurationStr() { return "Call time: " + m_callDuration.ToString(); }
            /// <summary>
            /// A line is free only when no incoming-call dialog is open, no call is established and
            /// no outgoing call is in progress. A ringing dialog alone makes the line busy.
            /// </summary>
            public bool IsReadyToCall() { return (m_incomingCallWnd == null) && !m_bCallEstablished && !m_bCalling; }
        }

        /// <summary>
        /// Signature of OnInitializationFinished, which OnAuthentificationSuccess queues after
        /// showing the window.
        /// </summary>
        public delegate void OnInitializationFinishedHandler();

        /// <summary>
        /// Lines are numbered 1..LineCount, and getLineButton has buttons only for ids 1 to 4.
        /// </summary>
        public const int LineCount = 4;
        /// <summary>
        /// Win32 style index and bits used with the imported window-style functions.
        /// </summary>
        const int GWL_STYLE = (-16);
        const Int32 WS_MAXIMIZEBOX = 0x00010000;
        const Int32 WS_MINIMIZEBOX = 0x00020000;

        /// <summary>
        /// The lines must exist before the current line's button is marked. All SDK handlers are
        /// attached before PostConfigurePhoneEvent queues OnConfigurePhone, which runs Initialize
        /// only after this constructor returns, so AbtoPhone_OnInitialized already has its handler
        /// when Initialize reports.
        /// </summary>
        public MainAppWindow()
        {
            InitializeComponent();

            for (int ln = 1; ln <= LineCount; ln++)
                m_linesList.Add(new LineInfo(ln));
            getLineButton(m_curLineId).IsLineCurrent = true;

            // Saved bounds are applied only when IsActual returns true. Otherwise the size and
            // position from XAML stay.
            LocalSettings.AppWndStateData wndState = App.Current.LSettings.AppWndState;
            if (wndState.IsActual())
            {
                Top = wndState.Top;
                Left = wndState.Left;
                Height = wndState.Height;
                Width = wndState.Width;
                if (wndState.Maximized)
                    WindowState = WindowState.Maximized;
            }

            m_AbtoPhone.OnInitialized += AbtoPhone_OnInitialized;
            m_AbtoPhone.OnLineSwiched += AbtoPhone_OnLineSwiched;
            m_AbtoPhone.OnIncomingCall += AbtoPhone_OnIncomingCall;
            m_AbtoPhone.OnEstablishedCall += AbtoPhone_OnEstablishedCall;
            m_AbtoPhone.OnClearedCall += AbtoPhone_OnClearedCall;
            m_AbtoPhone.OnToneReceived += AbtoPhone_OnToneReceived;
            m_AbtoPhone.OnRegistered += AbtoPhone_OnRegistered;
            m_AbtoPhone.OnPlayFinished += AbtoPhone_OnPlayFinished;
            m_AbtoPhone.OnEstablishedConnection += AbtoPhone_OnEstablishedConnection;
            m_AbtoPhone.OnClearedConnection += AbtoPhone_OnClearedConnection;
            m_AbtoPhone.OnTextMessageReceived += AbtoPhone_OnTextMessageReceived;
            m_AbtoPhone.OnTextMessageSentStatus += AbtoPhone_OnTextMessageSentStatus;
            m_AbtoPhone.OnPhoneNotify += AbtoPhone_OnPhoneNotify;
            m_AbtoPhone.OnRemoteAlerting += AbtoPhone_OnRemoteAlerting;

            // Configured and initialized while the sign-in window is open.
            PostConfigurePhoneEvent(false);
        }

        #region designer code
        /// <summary>
        /// GetWindowLong and SetWindowLong from User32 are imported under these names. They read or
        /// write the 32-bit style value of a window handle.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetWindowLong")]
        [return: MarshalAs(UnmanagedType.I4)]
        static extern int GetWindowLongPtr([In] IntPtr hWnd, [In] int nIndex);

        [DllImport("User32.dll", EntryPoint = "SetWindowLong")]
        [return: MarshalAs(UnmanagedType.I4)]
        static extern int SetWindowLongPtr([In] IntPtr hWnd, [In] int nIndex, [In] int dwNewLong);

        /// <summary>
        /// The window has a native handle by the time Loaded fires, so the style can be read, the
        /// minimize-box bit ORed in, and the result written back without clearing the other style
        /// bits.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            int style = GetWindowLongPtr(windowHandle, GWL_STYLE);
            SetWindowLongPtr(windowHandle, GWL_STYLE, style | WS_MINIMIZEBOX);
        }
        #endregion

        //######################
        #region Context
        // This is our SDK object. It's interface is defined in "SIPVoipCtrl.dll". Use OleView.exe util to see all it's methods and events in SIPVoipSDK.idl
        bool m_MP3RecordingEnabled = false;
        bool m_AutoAnswerEnabled = false;

        /// <summary>
        /// Set when Initialize throws. AbtoPhone_OnInitialized then shows the SDK message in a
        /// message box instead of the status box.
        /// </summary>
        private bool m_bSDKInitalizationError = false;
        /// <summary>
        /// Created during field initialization, which runs before the constructor body, so the
        /// constructor can attach handlers to it.
        /// </summary>
        CAbtoPhone m_AbtoPhone = new CAbtoPhone();
        public CAbtoPhone AbtoPhone
        {
            get { return m_AbtoPhone; }
        }

        /// <summary>
        /// Raised through the Dispatcher by OnAuthentificationSuccess after the window is shown.
        /// </summary>
        public event OnInitializationFinishedHandler OnInitializationFinished;

        // SIPVoipCtrl.dll provides reference to current active line: m_AbtoPhone.CurrentLine
        // Current line is used for: hold, dailing, retrive
        int m_curLineId = 1;

        /// <summary>
        /// Holds only LineInfo objects, and the line with id n is at index n-1.
        /// </summary>
        private ArrayList m_linesList = new ArrayList();

        /// <summary>
        /// Both expect an id from 1 to LineCount. Any other id makes the ArrayList indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private LineInfo GetCurLine() { return (LineInfo)m_linesList[m_curLineId - 1]; }
        private LineInfo GetLine(int lineId) { return (LineInfo)m_linesList[lineId - 1]; }

        private void DisplayConnectionsAll(LineInfo lnInfo)
        {
        }

        private void DisplayConnection(KeyValuePair<int, string> ci)
        {
        }

        private void RemoveConnection(int connectionId)
        {
        }

        /// <summary>
        /// Returns the largest connection id on the line, or 0 when the line has none. For ids {3,
        /// 7} it returns 7. callStartHangupBtn_Click treats 0 as having no connection to hang up by
        /// id.
        /// </summary>
        int GetSelectedConnection(LineInfo lnInfo)
        {
            int connId = 0;
            foreach(KeyValuePair<int,string> ci in lnInfo.m_conn)
            {
                if(connId < ci.Key)
                { 
                    connId = ci.Key; 
                }
            }
            return connId;
        }

        /// <summary>
        /// Search for the line cotaining call with "connectionId"
        /// </summary>
        /// <param name="connectionId"> connection id  </param>
        /// <returns></returns>
        LineInfo GetLineByConnection(int connectionId)
        {
            // Lines are checked in id order and the first one holding the id is returned. The null
            // result for an unknown id is ignored by AbtoPhone_OnRemoteAlerting.
            foreach (LineInfo lnInfo in m_linesList)
            {
                if (lnInfo.m_conn.ContainsKey(connectionId))
                    return lnInfo;
            }
            return null;
        }

		// this function is used when current line switches, or call status changes
        private void ChageControlsState(LineInfo li)
        {
            ChageLineCaption(li);

            buttonStartCall.Visibility = li.m_bCallEstablished || li.m_bCalling ?       Visibility.Hidden : Visibility.Visible;
            buttonHangUpCall.Visibility = li.m_bCallEstablished || li.m_bCalling ?      Visibility.Visible : Visibility.Hidden;
            // The address box shows the line's saved address, which is written back in
            // AbtoPhone_OnLineSwiched. It is set before the clear button, so the button follows the
            // new text and the call state, not what TextChanged chose.
            AddressBox.Text = li.m_addr;
            btnClearPhoneNumb.Visibility = li.m_bCallEstablished || li.m_bCalling || AddressBox.Text.Length == 0 ? Visibility.Hidden : Visibility.Visible;
            buttonHoldRetrieve.Visibility = li.m_bCallEstablished ? Visibility.Visible : Visibility.Hidden;
            buttonHoldRetrieve.Content = li.m_bCallHeld ? "Retrieve" : "Hold";

            buttonTransfer.Visibility = li.m_bCallEstablished ?         Visibility.Visible : Visibility.Hidden;
            buttonJoin.Visibility = li.m_bCallEstablished ?             Visibility.Visible : Visibility.Hidden;
            callDurationLabel.Visibility = li.m_bCallEstablished ? Visibility.Visible : Visibility.Hidden;
            // Set from the stored duration, so a line switched to mid-call shows its own time at
            // once, before the next timer tick.
            callDurationLabel.Text = li.CallDurationStr();

            /***********************
             *  ADDRESS TEXT BOX
             ************************/
            StateBox.Text = li.m_StateStr;
            // Recording state is kept per line, so the button label follows the line just shown.
            buttonRecStartStop.Content = li.m_bCallRecordStarted ? "RecStop" : "REC";
            receivedDtmfLabel.Text = li.m_usrInputStr;
        }

        // this function is used when call status changes
        private void ChageLineCaption(LineInfo li)
        {
            // Changes only the line button's established marker. Handlers for a non-current line
            // call this instead of ChageControlsState.
            getLineButton(li.m_id).IsCallEstablished = li.m_bCallEstablished;
        }

        /// <summary>
        /// Ids outside 1 to 4 fall back to the first line button.
        /// </summary>
        private LineButton getLineButton(int lineId)
        {
            switch (lineId)
            {
                case 1: { return buttonLine1; }
                case 2: { return buttonLine2; }
                case 3: { return buttonLine3; }
                case 4: { return buttonLine4; }
            }
            return buttonLine1;
        }
        /// <summary>
        /// prevCurLine must be the line that was current before the switch, so
        /// AbtoPhone_OnLineSwiched calls this before updating m_curLineId.
        /// </summary>
        private void HighlightCurLine(int prevCurLine, int newCurLine)
        {
            getLineButton(prevCurLine).IsLineCurrent = false;
            getLineButton(newCurLine).IsLineCurrent = true;
        }

        /// <summary>
        /// Stores msg as the state text of one line, or of every line when lnInfo is null, and
        /// shows it at once only if displayNow is set. Callers pass false when ChageControlsState
        /// will copy m_StateStr to the status box anyway.
        /// </summary>
        private void displayNotifyMsg(string msg, LineInfo lnInfo = null, bool displayNow = true)
        {
            // The SDK's trial-license notice is shown as "Ready".
            if (msg == "-Trial license used-")
            {
                msg = "Ready";
            }

            if (lnInfo == null)
            {
                foreach (LineInfo ln in m_linesList)
                {
                    ln.m_StateStr = msg;
                }
            }
            else
            {
                lnInfo.m_StateStr = msg;
            }

            if (displayNow)
            {
                StateBox.Text = msg;
            }
        }

        /// <summary>
        /// Returns true as soon as any line is not free to call. That includes a line that is only
        /// ringing or dialing, not just one with an established call. MenuItem_Settings_Click uses
        /// it to refuse changes while any line is busy.
        /// </summary>
        public bool isEstablishedCall()
        {
            foreach (LineInfo l in m_linesList)
            {
                if (!l.IsReadyToCall()) 
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Queues OnMakeCall on the window's Dispatcher, so it can be called from other windows and
        /// returns before the call starts.
        /// </summary>
        public void PostMakeCallEvent(string addr)
        {
            this.Dispatcher.BeginInvoke(new Action<string>(OnMakeCall), addr);
        }

        protected void OnMakeCall(string addr)
        {
            if (GetCurLine().IsReadyToCall())
            {
                AddressBox.Text = addr;
                MakeCall(GetCurLine(), addr);
                return;
            }

            //  current line is busy. Try other line for call
            for (int ln = 1; ln <= LineCount; ln++)
            {
                LineInfo li = GetLine(ln);
                if (li.IsReadyToCall())
                {
                    m_AbtoPhone.SetCurrentLine(ln);
                    MakeCall(GetLine(ln), addr);
                    return;
                }
            }

            // Reached only when every one of the LineCount lines is busy.
            MessageBox.Show("Can't call. No line available");
        }
        /// <summary>
        /// Queues OnConfigurePhone. Passing true also copies the stored SIP account into the
        /// registration settings before initializing.
        /// </summary>
        public void PostConfigurePhoneEvent(bool bAddRegistration)
        {
            this.Dispatcher.BeginInvoke(new Action<bool>(OnConfigurePhone), bAddRegistration);
        }
        /// <summary>
        /// Loads the stored phone configuration, when there is one, and initializes the SDK. Its
        /// result arrives in AbtoPhone_OnInitialized.
        /// </summary>
        protected void OnConfigurePhone(bool bAddRegistration)
        {
            CConfig cfg = m_AbtoPhone.Config;
            string cfgFile = App.Current.LSettings.phoneCfgFile();
            if (System.IO.File.Exists(cfgFile))
                cfg.Load(cfgFile);

            // The config stores these options as ints, and any nonzero value means enabled.
            m_MP3RecordingEnabled = !(cfg.MP3RecordingEnabled == 0);
            m_AutoAnswerEnabled = !(cfg.AutoAnswerEnabled == 0);

            if (bAddRegistration)
            {
                LocalSettings sett = App.Current.LSettings;
                cfg.RegDomain = sett.SipAccess.Domain;
                cfg.RegUser = sett.SipAccess.User;
                cfg.RegPass = sett.SipAccess.Pass;
                // Same registration values as OnRegisterPhone, set before Initialize so they are
                // part of the configuration it starts with.
                cfg.RegExpire = 300;
            }

            // An exception from Initialize is not rethrown. Only the flag records it, for
            // AbtoPhone_OnInitialized.
            try
            {
                m_AbtoPhone.Initialize();
            }
            catch (Exception)
            {
                m_bSDKInitalizationError = true;
            }
        }

        /// <summary>
        /// Queues OnRegisterPhone on the Dispatcher.
        /// </summary>
        public void PostRegisterPhoneEvent()
        {
            this.Dispatcher.BeginInvoke(new Action(OnRegisterPhone));
        }

        /// <summary>
        /// Unlike OnConfigurePhone, this runs when the SDK is already initialized, so the new
        /// registration fields take effect through ApplyConfig rather than Initialize.
        /// </summary>
        protected void OnRegisterPhone()
        {
            // add sip registration
            CConfig  cfg = m_AbtoPhone.Config;
            LocalSettings sett = App.Current.LSettings;
            cfg.RegDomain = sett.SipAccess.Domain;
            cfg.RegUser = sett.SipAccess.User;
            cfg.RegPass = sett.SipAccess.Pass;
            cfg.RegExpire = 300;
            m_AbtoPhone.ApplyConfig();
        }

        //######################
        public void PostAuthentificationSuccessEvent()
        {
            this.Dispatcher.BeginInvoke(new Action(OnAuthentificationSuccess));
        }

        /// <summary>
        /// The window is shown first and OnInitializationFinished is queued behind it, so its
        /// subscribers run after Show has returned.
        /// </summary>
        public void OnAuthentificationSuccess()
        {
            this.Show();
            this.Dispatcher.BeginInvoke(OnInitializationFinished);
        }
        #endregion
        #region Member functions
        //###################################################
        #region Event Handlers. Button's Click Events
        private void callStartHangupBtn_Click(object sender, RoutedEventArgs e)
        {
            // The same button starts or ends a call, depending on the current line's flags.
            LineInfo li = GetCurLine();
            if (li.m_bCallEstablished || li.m_bCalling)
            {
                // A known connection is hung up by its id; with none recorded, the SDK ends its
                // last call instead. m_bIHangupCall stays set until AbtoPhone_OnClearedCall resets
                // it.
                int connectionId = GetSelectedConnection(li);
                if(0 != connectionId)
                {
                    m_AbtoPhone.HangUp(connectionId);
                }
                else
                {
                    m_AbtoPhone.HangUpLastCall();
                }

                li.m_bIHangupCall = true;
            }
            else
            {
                MakeCall(li, this.AddressBox.Text);
            }
        }

        // Unified function for S.I.P. calls and calls from IM window
        private void MakeCall(LineInfo lnInfo, string addr)
        {
            // Used by the start button and by OnMakeCall. An empty address does nothing. Otherwise
            // the user confirms in an IncomingCallWindow opened in outgoing mode, and declining
            // returns before any line state changes.
            if (addr.Length == 0) // You mast specify a destination address first, like "foo@sip.address.com"
                return;

            // just confirmation window
            IncomingCallWindow wnd = new IncomingCallWindow(addr, lnInfo.m_id, this, true, 1);
            wnd.ShowDialog();
            if (!wnd.UserAllowsAnswerCall())
                return;

            // The call type is written to the config before StartCall, so the call uses the audio
            // or video choice just made.
            ApplyCallType(wnd.UserAllowsVideoCall());

            // Not shown yet, because ChageControlsState below copies the line's state text to the
            // status box.
            displayNotifyMsg("Calling...", lnInfo, false);

            lnInfo.m_bCalling = true;
            lnInfo.m_bIsOutgoingCall = true;
            lnInfo.m_addr = addr;
            // The start time is taken at dialing. The displayed duration is reset separately when
            // the call is established.
            lnInfo.m_callStartTime = DateTime.Now;
            ChageControlsState(lnInfo);
            m_AbtoPhone.StartCall(lnInfo.m_addr);
        }

        /// <summary>
        /// ApplyConfig runs only when the video flag actually changes. If VideoCallEnabled was 1
        /// and an audio call is chosen, it becomes 0 and the config is applied. Two audio calls in
        /// a row apply nothing.
        /// </summary>
        private void ApplyCallType(bool bVideoEnabled)
        {
            // Audio, or Video call ?
            CConfig cfg = m_AbtoPhone.Config;

            int callTypeVideo = cfg.VideoCallEnabled;

            cfg.VideoCallEnabled = bVideoEnabled ? 1 : 0;
            if (callTypeVideo != cfg.VideoCallEnabled)
            {
                m_AbtoPhone.ApplyConfig();
            }
        }

        /// <summary>
        /// Acts on the SDK's current call and then flips the line's flag. The label names the next
        /// action, so a held call shows "HOLD" once it is retrieved.
        /// </summary>
        private void holdRetreiveBtn_Click(object sender, RoutedEventArgs e)
        {
            LineInfo li = GetCurLine();

            m_AbtoPhone.HoldRetrieveCurrentCall();
            buttonHoldRetrieve.Content = li.m_bCallHeld ? "HOLD" : "Retrieve";

            li.m_bCallHeld = !li.m_bCallHeld;
        }

        /// <summary>
        /// Starts or stops playback on the current line. The same method also handles the SDK's
        /// play-finished event.
        /// </summary>
        private void playStartStopButton_Click(object sender, EventArgs e)
        {
            stopStartPlaying(false, m_curLineId);
        }

        /// <summary>
        /// Toggles recording on the current line. Cancelling the save dialog returns before the
        /// flag flips, so the line stays marked as not recording.
        /// </summary>
        private void recordStartStopBtn_Click(object sender, RoutedEventArgs e)
        {
            LineInfo li = GetCurLine();

            if (li.m_bCallRecordStarted)
            {
                m_AbtoPhone.StopRecording();
                buttonRecStartStop.Content = "REC";

                displayNotifyMsg("Recording stopped", li, true);
            }
            else
            {
                SaveFileDialog saveDlg = new SaveFileDialog();
                // The file type offered follows the MP3 option read from the config.
                saveDlg.Filter = m_MP3RecordingEnabled ? "Sound Files (*.mp3)|*.mp3" : "Sound Files (*.wav)|*.wav";
                saveDlg.OverwritePrompt = true;

                bool? result = saveDlg.ShowDialog();
                if (result.GetValueOrDefault() == false || result == null)
                    return;

                m_AbtoPhone.StartRecording(saveDlg.FileName);
                buttonRecStartStop.Content = "RecStop";
                displayNotifyMsg("Recording file: " + saveDlg.FileName, li, true);
            }
            li.m_bCallRecordStarted = !li.m_bCallRecordStarted;
        }

        /// <summary>
        /// Transfers the SDK's current call to the address typed in the transfer dialog. A
        /// cancelled dialog changes nothing.
        /// </summary>
        private void transferBtn_Click(object sender, RoutedEventArgs e)
        {   
            TransferWindow wnd = new TransferWindow(this);
            bool? result = wnd.ShowDialog();
            if (result.GetValueOrDefault() == false || result == null)
                return;
            
            m_AbtoPhone.TransferCall(wnd.textBoxAddr.Text);
        }

        /// <summary>
        /// m_selLineId starts at 0 and is read back after the dialog closes. Joining the current
        /// line to itself, or joining a line without an established call, does nothing.
        /// </summary>
        private void joinBtn_Click(object sender, RoutedEventArgs e)
        {
            JoinWindow wnd = new JoinWindow();
            wnd.m_curLineId = m_curLineId;
            wnd.m_selLineId = 0;
            bool? result = wnd.ShowDialog();
            if (result.GetValueOrDefault() == false || result == null)
                return;

            if (wnd.m_selLineId == m_curLineId)
                return;

            LineInfo lnFrom = GetLine(wnd.m_selLineId);
            LineInfo lnTo = GetCurLine();

            if ( !lnFrom.m_bCallEstablished )
                return;

            // Copy connections from lnFrom to lnTo
            foreach (KeyValuePair<int, string> ci in lnFrom.m_conn)
            {
                lnTo.m_conn.Add(ci.Key, ci.Value);
            }

            lnFrom.m_conn.Clear();
            DisplayConnectionsAll(lnTo);
            m_AbtoPhone.JoinToCurrentCall(wnd.m_selLineId);
        }

        /// <summary>
        /// Each line button's Tag holds its line id. Only the SDK is told here; m_curLineId and the
        /// controls change in AbtoPhone_OnLineSwiched.
        /// </summary>
        private void lineBtn_Click(object sender, RoutedEventArgs e)
        {
            LineButton button = (LineButton) sender;
            int id = (int) button.Tag;
            m_AbtoPhone.SetCurrentLine(id);
        }

        /// <summary>
        /// AddressBox is controlled by normal keyboard buttons, so this is just for keypad updating AddressBox
        /// </summary>
		private void DTFM_Click(object sender, RoutedEventArgs e)
        {
            // The keypad button's Tag holds the tone character.
            KeypadButton button = (KeypadButton)sender;
            char tone = (char)button.Tag;

            // Put tone into address box...If a call is in progress, tone is not put
			// If no call, then tone put into address box
            if (!GetCurLine().m_bCallEstablished)
            {
                // AddressBox_TextChanged runs on this change and removes any non-digit, so only
                // digit tones stay in the box.
                AddressBox.Text += tone;
            }

            // A failed SendToneEx is tried again after 100 ms, at most three times in all, since
            // each try blocks the UI thread; the last failure is dropped.
            bool bPressed = false;
            int tries = 0;
            while (!bPressed && tries++ < 3)
            {
                try
                {
                    m_AbtoPhone.SendToneEx(tone, 200, 1, 1, 0);
                    bPressed = true;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
        #endregion

        #region Event Handlers. Slider and ToggleButtons Event Handlers
        /// <summary>
        /// The slider value is truncated to an int, so 42.9 becomes 42.
        /// </summary>
        private void micVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_AbtoPhone.RecordVolume = (int)micVolume.Value;
        }

        private void spkVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_AbtoPhone.PlaybackVolume = (int)spkVolume.Value;
        }

        /// <summary>
        /// The SDK takes mute as an int: 1 for muted, 0 for not muted.
        /// </summary>
        private void micMuteBtn_Click(object sender, RoutedEventArgs e)
        {
            AbtoPhone.RecordMuted = micMuteBtn.IsChecked.Value ? 1 : 0;
        }

        private void spkMuteBtn_Click(object sender, RoutedEventArgs e)
        {
            AbtoPhone.PlaybackMuted = spkMuteBtn.IsChecked.Value ? 1 : 0;
        }
        #endregion

        /// <summary>
        /// Toggles playback for one line. When the SDK reports play finished for a line not marked
        /// as playing, it returns, so a manual stop followed by its own finished event does not
        /// open the file dialog.
        /// </summary>
        private void stopStartPlaying(bool bCalledByPlayFinishedEvent, int lineId)
        {
            LineInfo li = GetLine(lineId);
            if (bCalledByPlayFinishedEvent && li.m_bCallPlayStarted == false)   // OnPlayFinished called when Play stopped too.
                return;

            if (li.m_bCallPlayStarted) // Stop play
            {
                m_AbtoPhone.StopPlayback();
                // Shown at once only if the line is current. Otherwise it is kept in the line's
                // state text until that line is switched to.
                displayNotifyMsg("Play Finished", li, li.m_id == m_curLineId);
            }
            else // Start play
            {
                OpenFileDialog openDlg = new OpenFileDialog();
                openDlg.Multiselect = false;
                openDlg.Filter = "Sound Files (*.wav)|*.wav";

                bool? result = openDlg.ShowDialog();
                if (result.GetValueOrDefault() == false || result == null)
                    return;

                // A zero result from PlayFile leaves the flag unchanged, just as a cancelled
                // dialog does.
                int playNumbers = m_AbtoPhone.PlayFile(openDlg.FileName);
                if (playNumbers == 0)
                    return;

                displayNotifyMsg("Playing file: " + openDlg.FileName, li, true);
            }
            li.m_bCallPlayStarted = !li.m_bCallPlayStarted;
        }
        #endregion

        #region Event Handlers. SIPVoipCtrl SDK Event Handlers
        /// <summary>
        /// Reports the result of Initialize, which was queued from OnConfigurePhone.
        /// </summary>
        private void AbtoPhone_OnInitialized(string Msg)
        {
            if (m_bSDKInitalizationError)
            {
                MessageBox.Show(Msg);
                return;
            }

            displayNotifyMsg(Msg);
        }

        private void AbtoPhone_OnLineSwiched(int lineId)
        {
            HighlightCurLine(m_curLineId, lineId);
            GetCurLine().m_addr = AddressBox.Text;
            m_curLineId = lineId;

            LineInfo li = GetCurLine();
            DisplayConnectionsAll(li);
            ChageControlsState(li);
        }

        /// <summary>
        /// With auto-answer on, no dialog is shown and the line state is not touched here.
        /// </summary>
        private void AbtoPhone_OnIncomingCall(string adress, int lineId)
        {
            // Auto answer enabled. Ignore
            if (m_AutoAnswerEnabled)
                return;

            LineInfo li = GetLine(lineId);
            
            li.m_callStartTime = DateTime.Now;
            li.m_bIsOutgoingCall = false;

            // Windows call the windows and wait for result 
            li.m_incomingCallWnd = new IncomingCallWindow(adress, lineId, this, false, m_AbtoPhone.HasSIPBodyVideoMedia(lineId));
            // ShowDialog blocks while the dialog is open, but other SDK events still run.
            // AbtoPhone_OnClearedCall may close the dialog and clear the field, which the null
            // check below detects.
            li.m_incomingCallWnd.ShowDialog();

            if(li.m_incomingCallWnd == null)        // incoming call status changed from aother party.
                return;

            // The line is made current before AnswerCall or RejectCall, which take no line id.
            m_AbtoPhone.SetCurrentLine(lineId);

            if (li.m_incomingCallWnd.UserAllowsAnswerCall())     // answer
            {
                ApplyCallType(li.m_incomingCallWnd.UserAllowsVideoCall());
                m_AbtoPhone.AnswerCall();
            }
            else                     // reject
            {
                m_AbtoPhone.RejectCall();
                li.m_bIHangupCall = true;
            }

            // Clearing the field lets IsReadyToCall depend only on the call flags again.
            li.m_incomingCallWnd = null;

        }

        // SIPVoipCtrl.dll notification.Established call
        private void AbtoPhone_OnEstablishedCall(string msg, int lineId)
        {
            // The received-tone text starts empty for each established call, and the duration
            // timer restarts from zero.
            LineInfo li = GetLine(lineId);

            li.m_usrInputStr = "";
            li.m_bCallEstablished = true;
            li.m_bCalling = false;
            startCallDurationTimer(li);
            // For the current line, the message appears through ChageControlsState. Any other line
            // only gets its button updated.
            displayNotifyMsg(msg, li, false);
            if (lineId == m_curLineId)
                ChageControlsState(li);
            else
                ChageLineCaption(li);

            // The video window cannot be resized while a call is established.
            // AbtoPhone_OnClearedCall allows resizing again.
            App.Current.VideoWindow.ResizeMode = ResizeMode.NoResize;
        }

        // SIPVoipCtrl.dll notification. Call cleared
        private void AbtoPhone_OnClearedCall(string Msg, int status, int lineId)
        {
            // The history item is created from the line before its flags and timer are reset
            // below.
            LineInfo li = GetLine(lineId);
            App.Current.HistData.Add( new HistItem(li));

            li.m_bCallEstablished = false;
            li.m_bCalling = false;
            li.m_bIsOutgoingCall = false;
            li.m_bIHangupCall = false;
            li.m_bCallRecordStarted = false;
            li.m_bCallHeld = false;
            li.m_bCallPlayStarted = false;
            // The timer is stopped but kept for the next call. A line whose calls never reached
            // the established state has no timer.
            if(li.m_callDurationTimer != null)
                li.m_callDurationTimer.Stop();

            if (li.m_incomingCallWnd != null)   // When incoming call but caller not answer and ends. We should close incoming call notif window
            {
                li.m_incomingCallWnd.Close();
                li.m_incomingCallWnd = null;
            }

            // getErrCode turns the SIP status into text, so a status of 486 appends "Status:
            // Number Busy ".
            displayNotifyMsg(Msg + ". Status: " + getErrCode(status), li, false);
            if (lineId == m_curLineId)
                ChageControlsState(li);
            else
                ChageLineCaption(li);

            App.Current.VideoWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        // SIPVoipCtrl.dll notification. DTMF tone received
        private void AbtoPhone_OnToneReceived(int tone, int connectionId, int lineId)
        {
            // The SDK passes the tone as a character code, so 49 becomes '1'. Tones accumulate
            // until the next call on this line is established.
            LineInfo li = GetLine(lineId);
            li.m_usrInputStr += (char) tone;
            if (lineId == m_curLineId)
                receivedDtmfLabel.Text = li.m_usrInputStr;
        }

        // SIPVoipCtrl.dll notification. Return of Phone.ApplyConfig with SIP registration settings
        private void AbtoPhone_OnRegistered(string Msg)
        {
            // A message containing neither phrase leaves the indicator color unchanged and only
            // updates its tooltip.
            if (Msg.Contains("Registration success"))
            {
                RegStateIndicator.Fill = (System.Windows.Media.Brush)(this.Resources["RegSuccessBrush"]);
            }
            else if (Msg.Contains("Registration failure"))
            {
                RegStateIndicator.Fill = (System.Windows.Media.Brush)(this.Resources["RegErrBrush"]);
            }
            RegStateIndicator.ToolTip = Msg;
        }

        // SIPVoipCtrl.dll notification. Auto stop playback.
        private void AbtoPhone_OnPlayFinished(string Msg)
        {
            // Only messages of the form "Play Finished on Line: 2" are handled. The text after the
            // prefix is parsed as the line id, here 2, and passed on with the event flag set.
            string PlayFinished = "Play Finished on Line: ";

            if (Msg.IndexOf(PlayFinished) == 0)
            {
                string lnId = Msg.Substring(PlayFinished.Length);
                stopStartPlaying(true, int.Parse(lnId));
            }
        }

        /// <summary>
        /// During an outgoing call the remote party is the called address; otherwise it is the
        /// caller. The user name taken from that SIP URI replaces the line's address and is stored
        /// under the connection id.
        /// </summary>
        private void AbtoPhone_OnEstablishedConnection(string addrFrom, string addrTo, int connectionId, int lineId)
        {
            LineInfo li = GetLine(lineId);
            li.m_addr = HistItem.GetUserNameFromSipUri(li.m_bCalling ? addrTo : addrFrom);
            // Dictionary.Add throws if the same connection id is reported twice for a line.
            li.m_conn.Add(connectionId, li.m_addr);

            if (lineId == m_curLineId)
            {
                DisplayConnection(new KeyValuePair<int, string>(connectionId, li.m_addr));
            }
        }

        /// <summary>
        /// Removing an id that is not on the line does nothing.
        /// </summary>
        private void AbtoPhone_OnClearedConnection(int connectionId, int lineId)
        {
            LineInfo li = GetLine(lineId);
            li.m_conn.Remove(connectionId);
            if (lineId == m_curLineId)
            {
                RemoveConnection(connectionId);
            }
        }

        /// <summary>
        /// Received messages are added to the shared IM data as incoming items.
        /// </summary>
        private void AbtoPhone_OnTextMessageReceived(string from, string message)
        {
            App.Current.IMData.Add(new IMItem(from, message, true));
        }

        /// <summary>
        /// The send result updates the latest item sent to that address in the IM data.
        /// </summary>
        private void AbtoPhone_OnTextMessageSentStatus(string address, string reason, int bSuccess)
        {
            App.Current.IMData.SetLastSentItemStatus(address, bSuccess);
        }

        // Notification from SIPVoipCtrl.dll. Phone message about some changes in lines
		// e.g. when phone was started this event is used to display status 
		// e.g. when cleanuping phone to set idle status
        private void AbtoPhone_OnPhoneNotify(string message)
        {
            // Line X becomes - "Ready"
            if (message.Contains("Registered as"))
            {
                RegStateIndicator.ToolTip = message;
                return;
            }

            // Every notice other than a registration notice replaces the state text of all lines
            // and is shown at once.
            displayNotifyMsg(message, null, true);
        }

        /// <summary>
        /// Messages for connections held by no line are ignored, and the text is shown at once only
        /// when the line is current. Code 180 is not listed in getErrCode, so the text becomes
        /// "Remote alerting: 180 " followed by the reason.
        /// </summary>
        private void AbtoPhone_OnRemoteAlerting(int connectionId, int responseCode, string reasonMsg)
        {
            LineInfo li = GetLineByConnection(connectionId);
            if (li == null)
                return;
            
            string msg = "Remote alerting: " + getErrCode(responseCode) + reasonMsg;
            displayNotifyMsg(msg, li, li.m_id == m_curLineId);
        }

        /// <summary>
        /// Maps SIP status codes to short text with a trailing space, ready for concatenation.
        /// Codes not listed come back as the number plus a space, so 499 gives "499 ".
        /// </summary>
        private string getErrCode(int code)
        {
            switch(code)
            {
                case 400 : {return "Bad Request ";}
                case 401 : {return "Unauthorized Call ";}
                case 402 : {return "Payment Required ";}
                case 403 : {return "Error Processing Request. ";}
                case 404 : {return "Invalid Number. ";}
                case 405 : {return "Method Not Allowed ";}
                case 406 : {return "Not Acceptable ";}
                case 407 : {return "Proxy Authentication Required ";}
                case 408 : {return "Request Timeout ";}
                case 409 : {return "Conflict ";}
                case 410 : {return "Gone ";}
                case 411 : {return "Length Required ";}
                case 413 : {return "Request Entity Too Large ";}
                case 414 : {return "Request URI Too Long ";}
                case 415 : {return "Unsupported Media Type ";}
                case 416 : {return "Unsupported URI Scheme ";}
                case 420 : {return "Bad Extension ";}
                case 421 : {return "Extension Required ";}
                case 423 : {return "Interval Too Brief ";}
                case 480 : {return "Temporarily Unavailable ";}
                case 481 : {return "Call/Transaction Does Not Exist ";}
                case 482 : {return "Loop Detected ";}
                case 483 : {return "Too Many Hops ";}
                case 484 : {return "Address Incomplete ";}
                case 485 : {return "Ambiguous ";}
                case 486 : {return "Number Busy ";}
                case 487 : {return "Request Terminated ";}
                case 488 : {return "Not Acceptable Here ";}
                case 491 : {return "Request Pending ";}
                case 493 : {return "Undecipherable ";}
                case 500 : {return "Server Internal Error ";}
                case 501 : {return "Not Implemented ";}
                case 502 : {return "Bad Gateway ";}
                case 503 : {return "Service Unavailable ";}
                case 504 : {return "Server Time-Out ";}
                case 505 : {return "Version Not Supported ";}
                case 513 : {return "Message Too Large ";}
                case 600 : {return "Busy Everywhere ";}
                case 603 : {return "Declined ";}
                case 604 : {return "Does Not Exist Anywhere ";}
                case 606 : {return "Not Acceptable ";}
            }
            return code.ToString() + " ";
        }

        #endregion

        #region Utility functions. 
        /// <summary>
        /// Reuses the line's timer if it exists. The duration is reset to zero before starting, so
        /// each call counts from 00:00:00. Each tick adds one second, matching the 1000 ms
        /// interval.
        /// </summary>
        private void startCallDurationTimer(LineInfo lnInfo)
        {
            if (lnInfo.m_callDurationTimer == null)
            {

                lnInfo.m_callDurationTimer = new System.Windows.Forms.Timer();
                lnInfo.m_callDurationTimer.Tick += new EventHandler(OnCallDurationTimerEvent);
                lnInfo.m_callDurationTimer.Interval = 1000; // with interval 1 sec the value have to be increased by 1 sec.
            }
            lnInfo.m_callDuration = new TimeSpan(0, 0, 0);
            lnInfo.m_callDurationTimer.Start();
            
        }
        /// <summary>
        /// All line timers share this handler, which finds the line whose timer fired by comparing
        /// references. Only the current line's duration is written to the label; the others count
        /// without display.
        /// </summary>
        private void OnCallDurationTimerEvent(object sender, EventArgs e)
        {
            for (int i = 1; i <= LineCount; i++)
            {
                LineInfo li = GetLine(i);
                if (sender == li.m_callDurationTimer)
                {
                    li.m_callDuration += new TimeSpan(0, 0, 1);         // add 1 sec
                    if (i == m_curLineId)
                        callDurationLabel.Text = li.CallDurationStr();
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// TextChanged can fire while the window's controls are still being created, before
        /// btnClearPhoneNumb exists.
        /// </summary>
        private void AddressBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.btnClearPhoneNumb == null)         // controls are not initialized
                return;

            int pos = AddressBox.SelectionStart;
            string str = AddressBox.Text;

            // Each non-digit character removes all of its copies from the text, so "1a2a" becomes
            // "12".
            foreach (char ch in AddressBox.Text.ToCharArray())
            {
                if (!Regex.IsMatch(ch.ToString(), "^[0-9]*$"))
                {
                    str = str.Replace(ch.ToString(), "");
                }
            }
            // Setting Text raises TextChanged again, but the second pass finds nothing to remove.
            // The caret returns to its old index.
            AddressBox.Text = str;
            AddressBox.SelectionStart = pos;
            btnClearPhoneNumb.Visibility = AddressBox.Text.Length == 0 ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Clearing the text raises AddressBox_TextChanged, which hides this button.
        /// </summary>
        private void btnClearPhoneNumb_Click(object sender, RoutedEventArgs e)
        {
            AddressBox.Text = "";
        }

        #region IHM Event Handlers

        private void MenuItem_ShowHist_Click(object sender, RoutedEventArgs e)
        {
            App.Current.ShowHist();
        }

        private void MenuItem_ShowContacts_Click(object sender, RoutedEventArgs e)
        {
            App.Current.ShowContacts();
        }

        private void MenuItem_ShowIM_Click(object sender, RoutedEventArgs e)
        {
            App.Current.ShowIM();
        }

        private void MenuItem_ShowVideo_Click(object sender, RoutedEventArgs e)
        {
            App.Current.ShowVideo();
        }

        /// <summary>
        /// Settings cannot be changed while any line is busy.
        /// </summary>
        private void MenuItem_Settings_Click(object sender, RoutedEventArgs e)
        {
            if (isEstablishedCall())
                return;

            // Ask user about new settings
            CConfig cfg = m_AbtoPhone.Config;
            ConfigWindow wnd = new ConfigWindow(cfg, this);
            bool? result = wnd.ShowDialog();
            if (result.GetValueOrDefault() == false || result == null)
            {
                m_AbtoPhone.CancelConfig(); // load original configigurations
                return;
            }

            // save configurations
            m_AbtoPhone.ApplyConfig();

            // The stored file is written with empty license fields, and the cfg object keeps those
            // empty values as well.
            cfg.LicenseUserId = "";
            cfg.LicenseKey = "";
            cfg.Store(App.Current.LSettings.phoneCfgFile());

            // Reread because the dialog may have changed these options.
            m_MP3RecordingEnabled = !(cfg.MP3RecordingEnabled == 0);
            m_AutoAnswerEnabled = !(cfg.AutoAnswerEnabled == 0);
        }

        /// <summary>
        /// RememberMe is cleared and saved before the application shuts down.
        /// </summary>
        private void MenuItem_Logout_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Current.LSettings.SipAccess.RememberMe = false;
            App.Current.LSettings.Save();
            App.Current.Shutdown();
        }

        /// <summary>
        /// Ends the whole application rather than only this window.
        /// </summary>
        private void btnCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            App.Current.Shutdown();
        }

        private void btnMinimizeClick(object sender, System.Windows.RoutedEventArgs e)
        {
            //default WindowsChrome
            SystemCommands.MinimizeWindow(Window.GetWindow(this));
        }
        #endregion

        /// <summary>
        /// The window's context menu is placed against the window itself before it opens.
        /// </summary>
        private void btnMenuClick(object sender, RoutedEventArgs e)
        {
            ContextMenu.PlacementTarget = this;
			ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// Closing the window ends the whole application. Shutdown closes every window before
		/// App_Exit saves the settings, so the window's place is stored here whichever way the
		/// program ends. A window never shown has empty bounds and stores nothing.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// RestoreBounds holds the normal-state size and position even while maximized. A
			// maximized window therefore stores its last normal bounds together with the Maximized
			// flag.
			if (!RestoreBounds.IsEmpty)
			{
				LocalSettings.AppWndStateData wndState = App.Current.LSettings.AppWndState;
				wndState.Top = RestoreBounds.Top;
				wndState.Left = RestoreBounds.Left;
				wndState.Height = RestoreBounds.Height;
				wndState.Width = RestoreBounds.Width;
				wndState.Maximized = WindowState == WindowState.Maximized;
			}
			App.Current.Shutdown();
		}

        /// <summary>
        /// Each case edits Text, so AddressBox_TextChanged filters the result.
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                AddressBox.Text = "";
            }
            else if ((e.Key == Key.Back) && (AddressBox.Text.Length > 0))
            {
                // Backspace on an empty box does nothing.
                AddressBox.Text = AddressBox.Text.Remove(AddressBox.Text.Length - 1, 1);
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                // Appends the digit key's enum name, and the digit filter then keeps only its digit.
                // For example, Key.D5 gives "D5" and leaves "5". Other keys, such as F1, add nothing.
                AddressBox.Text += e.Key.ToString();
            }
        }
    }
}
