using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
 
 
namespace callaTor
{
    /* History items */
    public class HistItem : INotifyPropertyChanged
    {
 
        /// <summary>
        /// Holds one of the six short codes used as keys in statusImagesStr, such as "OEst" or
        /// "IMis"; the constructor from a LineInfo sets it, and Load copies it from XML.
        /// </summary>
        public string status { get; set; }
        public string addr { get; set; }
 
        public string contact { get; set; }
 
        public string time { get; set; }
        public string duration { get; set; }
         
        public string imageStr { get; set; }
 
        /// <summary>
        /// Looks up the image pack URI for the current status code; a code that is not one of the
        /// six keys makes the dictionary lookup throw instead of returning a default.
        /// </summary>
        public string statusImage
        {
            get { return statusImagesStr[status]; }
        }
 
        public event PropertyChangedEventHandler PropertyChanged;
 
        private enum CallStatus
        {
            eIncommingAccepted,
            eIncommingCanceled,
            eIncommingMissed,
            eOutgoingAnswered,
            eOutgoingCanceled,
            eOutgoingNoAnswer
        }
 
        /// <summary>
        /// Maps each status code to a WPF pack URI for its image; the first letter says incoming or
        /// outgoing, and the rest says how the call ended.
        /// </summary>
        static private Dictionary<string, string> statusImagesStr = new Dictionary<string, string>()
        {
            {"IEst", "pack://application:,,,/Images/CallStatus/INCOMMING_ACCEPTED.png"},
            {"ICan", "pack://application:,,,/Images/CallStatus/INCOMMING_CANCELED.png"},
            {"IMis", "pack://application:,,,/Images/CallStatus/INCOMMING_MISSED.png"},
            {"OEst", "pack://application:,,,/Images/CallStatus/OUTGOING_ANSWERed.png"},
            {"OCan", "pack://application:,,,/Images/CallStatus/OUTGOING_CANCELED.png"},
            {"ONoAns", "pack://application:,,,/Images/CallStatus/OUTGOING_NO_ANSWER.png"}
        };
 
 
        public HistItem()
        {
        }
 
        /// <summary>
        /// Chooses the status from three flags: an established call counts as answered even if we
        /// hung up, and otherwise our own hang-up means canceled. For example, an outgoing call
        /// with m_bCallEstablished false and m_bIHangupCall true gets "OCan", and with both false
        /// it gets "ONoAns".
        /// </summary>
        public HistItem(MainAppWindow.LineInfo lnInfo)
        {
            if (lnInfo.m_bIsOutgoingCall)
            {
                if (lnInfo.m_bCallEstablished)
                {
                    status = "OEst";
                }
                else if (lnInfo.m_bIHangupCall)
                {
                    status = "OCan";
                }
                else
                {
                    status = "ONoAns";
                }
            }
            else
            {
                if (lnInfo.m_bCallEstablished)
                {
                    status = "IEst";
                }
                else if (lnInfo.m_bIHangupCall)
                {
                    status = "ICan";
                }
                else
                {
                    status = "IMis";
                }
            }
 
            addr = GetUserNameFromSipUri(lnInfo.m_addr);
            // Must run after addr is set, because the contact lookup is keyed by the shortened
            // address.
            mapContactName();
            time = lnInfo.m_callStartTime.ToString();
            duration = formatDurationStr(lnInfo.m_bCallEstablished, lnInfo.m_callDuration);
 
        }
 
        /// <summary>
        /// Shows hours only when they are nonzero; for example, 1h 2m 5s gives "01:02:05" and 75
        /// seconds gives "01:15".
        /// </summary>
        protected string formatDurationStr(bool bCallEstablished, TimeSpan s)
        {
            string stDuration;
 
            // for a canceled calls we don't want duration
            if(!bCallEstablished){
                return "-";
            }
            if (s.Hours != 0)
            {
                stDuration = string.Format("{0:00}:{1:00}:{2:00}", s.Hours, s.Minutes, s.Seconds);
            }
            else
            {
                stDuration = string.Format("{0:00}:{1:00}", s.Minutes, s.Seconds);
            }
            return stDuration;
        }
 
        /// <summary>
        /// Falls back to the raw address when the contact lookup returns an empty name, so the
        /// displayed contact is never blank. Only "contact" is announced to bindings.
        /// </summary>
        public void mapContactName()
        {
            contact = App.Current.ContData.GetContactName(addr);
            if(contact.Length == 0){
                contact = addr;
            }
            NotifyPropertyChanged("contact");
 
        }
 
 
        /// <summary>
        /// Reduces a SIP address to a display name by trying three rules in order: first, text
        /// between the first pair of double quotes, so "\"Front Desk\" &lt;sip:100@host&gt;" gives
        /// "Front Desk"; second, with no '@', the input comes back unchanged; third, the text
        /// between "sip:" (or the start) and '@', so "sip:100@host" and "100@host" both give "100".
        /// </summary>
        public static string GetUserNameFromSipUri(string fromUri)
        {
            int start, end;
            // eExtract quoted name from sip uri
            if (fromUri.IndexOf('"') != -1)
            {
                start = fromUri.IndexOf('"') + 1;
                end = fromUri.IndexOf('"', start);
                // An opening quote with no closing quote leaves the whole input untouched.
                if (end == -1)
                    return fromUri;
                return fromUri.Substring(start, end - start);
            }
 
            // look for @
            int pos = fromUri.IndexOf('@');
            if (pos == -1)
            {
                return fromUri;
            }
 
            // remove host + sip: scheme 
            start = fromUri.IndexOf("sip:");
            if (start == -1)
            {
                start = 0;
            }
            else
            {
                start = start + 4;
            }
            return fromUri.Substring(start, pos - start);
        }
 
        /// <summary>
        /// Reads known attributes in any order and ignores unknown ones; an attribute that is
        /// absent leaves its property unchanged. Returns false only when addr ends up as the empty
        /// string.
        /// </summary>
        public bool Load(XmlNode n)
        {
            foreach (XmlAttribute attr in n.Attributes)
            {
                switch (attr.Name)
                {
                    case "status":
                        status = attr.InnerText;
                        break;
                    case "addr":
                        addr = attr.InnerText;
                        break;
                    case "time":
                        time = attr.InnerText;
                        break;
                    case "duration":
                        duration = attr.InnerText;
                        break;
                }
            }
            // Runs after the loop so that the lookup sees the loaded addr no matter where that
            // attribute appears.
            mapContactName();
            return (addr != string.Empty);
 
            
        }
 
        /// <summary>
        /// Writes the same attribute names that Load reads, so a written "hist" element
        /// round-trips. The contact is not stored; Load rebuilds it from the address.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("hist");
            writer.WriteAttributeString("status", status);
            writer.WriteAttributeString("addr", addr);
            writer.WriteAttributeString("time", time);
            writer.WriteAttributeString("duration", duration);
            writer.WriteEndElement();
        }

        /// <summary>
        /// With no subscribers the event is null, so raising is skipped. The default empty name
        /// tells WPF bindings that all properties changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
 
 
    }
    
    // Incomming messages item
    public class IMItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Stores the Status enum value as an int, which is also the key into statusImagesStr and
        /// the form written to XML.
        /// </summary>
        public int status { get; set; }
        public string addr { get; set; }
        public string contact { get; set; }
        public string message { get; set; }
        public string time { get; set; }
 
 
        public string statusImage
        {
            get { return statusImagesStr[status]; }
        }
 
        public enum Status
        {
            eReceived,
            eSent,
            eNoAnswer,
        };
 
        static private Dictionary<int, string> statusImagesStr = new Dictionary<int, string>()
        {
            {(int)Status.eReceived, "pack://application:,,,/Images/MessageStatus/RECEIVED.png"},
            {(int)Status.eSent, "pack://application:,,,/Images/MessageStatus/SENT.png"},
            {(int)Status.eNoAnswer, "pack://application:,,,/Images/MessageStatus/NO_ANSWER.png"}
        };
 
 
 
        public event PropertyChangedEventHandler PropertyChanged;
        public IMItem()
        {
            
        }
 
        /// <summary>
        /// Stamps the item with the local current time when it is created, and shortens the sender
        /// address the same way call history does.
        /// </summary>
        public IMItem(string from, string msg, bool isRecevied)
        {
            addr = HistItem.GetUserNameFromSipUri(from);
            message = msg;
            time = DateTime.Now.ToString();
            status = isRecevied ? (int)Status.eReceived : (int)Status.eSent;
            mapContactName();
        }
 
        /// <summary>
        /// Zero means the send failed and marks the message eNoAnswer; any nonzero value marks it
        /// eSent.
        /// </summary>
        public void setSentStatus(int bSuccess)
        {
            status = (bSuccess == 0) ? (int)Status.eNoAnswer : (int)Status.eSent;
        }
 
        public void mapContactName()
        {
            contact = App.Current.ContData.GetContactName(addr);
            if (contact.Length == 0)
            {
                contact = addr;
            }
            NotifyPropertyChanged("contact");
        }
 
        /// <summary>
        /// Works like HistItem.Load, but status must be an integer string: int.Parse throws on
        /// anything else, such as "IEst". Write produces that integer form.
        /// </summary>
        public bool Load(XmlNode n)
        {
            foreach (XmlAttribute attr in n.Attributes)
            {
                switch (attr.Name)
                {
                    case "status":
                        status = int.Parse(attr.InnerText);
                        break;
                    case "addr":
                        addr = attr.InnerText;
                        break;
                    case "time":
                        time = attr.InnerText;
                        break;
                    case "message":
                        message = attr.InnerText;
                        break;
                }
            }
            mapContactName();
            return (addr != string.Empty);
        }
 
        /// <summary>
        /// Writes the status as its integer value so Load can parse it back; the contact name is
        /// left out and is recomputed on load.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("msg");
            writer.WriteAttributeString("status", status.ToString());
            writer.WriteAttributeString("addr", addr);
            writer.WriteAttributeString("time", time);
            writer.WriteAttributeString("message", message);
            writer.WriteEndElement();
        }
 
 
 
        public void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
 
}
