// STAND-IN: a plain replacement for the commercial VoIP SDK's COM interop assembly (SIPVoipSDK),
// which can't be had here. It holds only the members callaTor calls. There is no network, no SIP
// server, no audio or video device: a call is answered at once by a far end that does not exist,
// no call or message ever comes in, and no password is checked. Every event is posted to the
// SynchronizationContext current when CAbtoPhone was made, so it arrives later on the UI thread,
// never inside the call that caused it, as with the real SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SIPVoipSDK
{
    /// <summary>
    /// The phone's settings, kept as name/value pairs. Store writes them as name=value lines and
    /// Load reads such a file back.
    /// </summary>
    public class CConfig
    {
        private Dictionary<string, string> m_values = new Dictionary<string, string>();

        internal Dictionary<string, string> Copy() { return new Dictionary<string, string>(m_values); }
        internal void Restore(Dictionary<string, string> values) { m_values = new Dictionary<string, string>(values); }

        private string Get(string name)
        {
            string value;
            return m_values.TryGetValue(name, out value) ? value : "";
        }

        private int GetInt(string name)
        {
            int value;
            return int.TryParse(Get(name), out value) ? value : 0;
        }

        private void Set(string name, object value) { m_values[name] = Convert.ToString(value); }

        public void Store(string path)
        {
            File.WriteAllLines(path, m_values.Select(p => p.Key + "=" + p.Value));
        }

        public void Load(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int pos = line.IndexOf('=');
                if (pos > 0)
                    m_values[line.Substring(0, pos)] = line.Substring(pos + 1);
            }
        }

        // Devices: there are no audio or video devices; the network interfaces are this machine's own addresses.
        private static readonly string[] m_noDevices = new string[0];
        public string[] PlaybackDevice { get { return m_noDevices; } }
        public string[] RecordDevice { get { return m_noDevices; } }
        public string[] VideoDevice { get { return m_noDevices; } }
        public string[] NetworkInterface
        {
            get
            {
                return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address.ToString()).ToArray();
            }
        }
        public int PlaybackDeviceCount { get { return PlaybackDevice.Length; } }
        public int RecordDeviceCount { get { return RecordDevice.Length; } }
        public int VideoDeviceCount { get { return VideoDevice.Length; } }
        public int NetworkInterfaceCount { get { return NetworkInterface.Length; } }

        public string ActivePlaybackDevice { get { return Get("ActivePlaybackDevice"); } set { Set("ActivePlaybackDevice", value); } }
        public string ActiveRecordDevice { get { return Get("ActiveRecordDevice"); } set { Set("ActiveRecordDevice", value); } }
        public string ActiveNetworkInterface { get { return Get("ActiveNetworkInterface"); } set { Set("ActiveNetworkInterface", value); } }
        public string ActiveVideoDevice { get { return Get("ActiveVideoDevice"); } set { Set("ActiveVideoDevice", value); } }
        public string StunServer { get { return Get("StunServer"); } set { Set("StunServer", value); } }
        public int ListenPort { get { return GetInt("ListenPort"); } set { Set("ListenPort", value); } }
        public int VideoCallEnabled { get { return GetInt("VideoCallEnabled"); } set { Set("VideoCallEnabled", value); } }
        public int MP3RecordingEnabled { get { return GetInt("MP3RecordingEnabled"); } set { Set("MP3RecordingEnabled", value); } }
        public int AutoAnswerEnabled { get { return GetInt("AutoAnswerEnabled"); } set { Set("AutoAnswerEnabled", value); } }
        public string RegDomain { get { return Get("RegDomain"); } set { Set("RegDomain", value); } }
        public string RegUser { get { return Get("RegUser"); } set { Set("RegUser", value); } }
        public string RegPass { get { return Get("RegPass"); } set { Set("RegPass", value); } }
        public int RegExpire { get { return GetInt("RegExpire"); } set { Set("RegExpire", value); } }
        public string LicenseUserId { get { return Get("LicenseUserId"); } set { Set("LicenseUserId", value); } }
        public string LicenseKey { get { return Get("LicenseKey"); } set { Set("LicenseKey", value); } }
    }

    /// <summary>
    /// The phone: four lines, each holding connections by id.
    /// </summary>
    public class CAbtoPhone
    {
        private readonly SynchronizationContext m_context = SynchronizationContext.Current ?? new SynchronizationContext();
        private readonly CConfig m_config = new CConfig();
        private Dictionary<string, string> m_appliedConfig = new Dictionary<string, string>();
        private readonly Dictionary<int, int> m_connLines = new Dictionary<int, int>();   // connection id -> line id
        private int m_curLineId = 1;
        private int m_lastConnId = 0;

        // State only: nothing is held, recorded or sent.
        private bool m_bHeld;
        private string m_recordFile;
        private int m_lastTone;

        public event Action<string> OnInitialized;
        public event Action<int> OnLineSwiched;
        public event Action<string, int> OnIncomingCall;
        public event Action<string, int> OnEstablishedCall;
        public event Action<string, int, int> OnClearedCall;
        public event Action<int, int, int> OnToneReceived;
        public event Action<string> OnRegistered;
        public event Action<string> OnPlayFinished;
        public event Action<string, string, int, int> OnEstablishedConnection;
        public event Action<int, int> OnClearedConnection;
        public event Action<string, string> OnTextMessageReceived;
        public event Action<string, string, int> OnTextMessageSentStatus;
        public event Action<string> OnPhoneNotify;
        public event Action<int, int, string> OnRemoteAlerting;

        public CConfig Config { get { return m_config; } }
        public int PlaybackVolume { get; set; }
        public int RecordVolume { get; set; }
        public int PlaybackMuted { get; set; }
        public int RecordMuted { get; set; }

        // The handler is looked up when the event arrives, so one removed meanwhile is not called.
        private void Post(Action raise)
        {
            m_context.Post(state => raise(), null);
        }

        public void Initialize()
        {
            Post(() => OnInitialized?.Invoke("Ready"));
        }

        public void ApplyConfig()
        {
            m_appliedConfig = m_config.Copy();
            string user = m_config.RegUser, domain = m_config.RegDomain;
            if (user.Length > 0 && domain.Length > 0)
                Post(() => OnRegistered?.Invoke("Registration success: " + user + "@" + domain));
            else
                Post(() => OnRegistered?.Invoke("Registration failure: no account set"));
        }

        public void CancelConfig()
        {
            m_config.Restore(m_appliedConfig);
        }

        public void SetCurrentLine(int lineId)
        {
            m_curLineId = lineId;
            Post(() => OnLineSwiched?.Invoke(lineId));
        }

        public void StartCall(string dest)
        {
            int connectionId = ++m_lastConnId;
            int lineId = m_curLineId;
            string own = m_config.RegUser + "@" + m_config.RegDomain;
            m_connLines.Add(connectionId, lineId);
            Post(() => OnEstablishedConnection?.Invoke(own, dest, connectionId, lineId));
            Post(() => OnEstablishedCall?.Invoke("Connected", lineId));
        }

        public void HangUp(int connectionId)
        {
            int lineId;
            if (!m_connLines.TryGetValue(connectionId, out lineId))
                return;
            m_connLines.Remove(connectionId);
            Post(() => OnClearedConnection?.Invoke(connectionId, lineId));
            if (!m_connLines.ContainsValue(lineId))
                Post(() => OnClearedCall?.Invoke("Call cleared", 0, lineId));
        }

        public void HangUpLastCall()
        {
            if (m_connLines.Count > 0)
                HangUp(m_connLines.Keys.Max());
        }

        public void TransferCall(string dest)
        {
            foreach (int connectionId in m_connLines.Where(c => c.Value == m_curLineId).Select(c => c.Key).ToList())
                HangUp(connectionId);
        }

        // The other line, left with no connection, is reported cleared as HangUp does.
        public void JoinToCurrentCall(int lineId)
        {
            List<int> moved = m_connLines.Where(c => c.Value == lineId).Select(c => c.Key).ToList();
            foreach (int connectionId in moved)
                m_connLines[connectionId] = m_curLineId;
            if (moved.Count > 0)
                Post(() => OnClearedCall?.Invoke("Call cleared", 0, lineId));
        }

        // No far end calls in, so no call ever rings on a line: there is nothing to answer or reject.
        public void AnswerCall()
        {
        }

        public void RejectCall()
        {
        }

        public int HasSIPBodyVideoMedia(int lineId)
        {
            return 0;
        }

        public void HoldRetrieveCurrentCall()
        {
            m_bHeld = !m_bHeld;
        }

        public void SendToneEx(int tone, int duration, int p1, int p2, int p3)
        {
            m_lastTone = tone;
        }

        public void StartRecording(string fileName)
        {
            m_recordFile = fileName;
        }

        public void StopRecording()
        {
            m_recordFile = null;
        }

        public int PlayFile(string fileName)
        {
            return File.Exists(fileName) ? 1 : 0;
        }

        public void StopPlayback()
        {
            int lineId = m_curLineId;
            Post(() => OnPlayFinished?.Invoke("Play Finished on Line: " + lineId));
        }

        public void SendTextMessage(string address, string message, int mimeType)
        {
            Post(() => OnTextMessageSentStatus?.Invoke(address, "Sent", 1));
        }
    }
}
