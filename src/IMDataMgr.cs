/*
 * Holds instant messages as an observable list in arrival order, oldest first, and stores them in
 * the message XML file from the app settings. It uses the same modified-flag scheme as the call
 * history: edits set the flag, and Save writes an "imMsgs" root with each item's Write output only
 * when the flag is set, then clears it. Load rebuilds the list from the file.
 * SetLastSentItemStatus updates the newest message for an address, matching on the user name taken
 * from a SIP URI.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace callaTor
{
    public class IMDataMgr
    {
        private ObservableCollection<IMItem> m_imList = new ObservableCollection<IMItem>();
        private bool m_bModified = false;

        public ObservableCollection<IMItem> GetCollection()
        {
            return m_imList;
        }

        public bool Add(IMItem newItem)
        {
            // Appending, unlike the history's insert at 0, keeps messages in chronological order,
            // which is what lets FindLast and SetLastSentItemStatus treat the end of the list as
            // newest.
            m_imList.Add(newItem);
            m_bModified = true;
            return true;
        }


        public IMItem Find(string addr)
        {
            foreach (IMItem i in m_imList)
                if (i.addr == addr)
                    return i;
            return null;
        }

        public IMItem FindLast(string addr)
        {

            // Enumerable.Last throws InvalidOperationException when no item matches, whereas Find
            // returns null.
            return m_imList.Last(i => i.addr == addr);
        }

        public void RemoveAll()
        {
            m_imList.Clear();
            m_bModified = true;
        }
        public void RemoveItem(int idx)
        {
            if (idx < 0 || idx >= m_imList.Count)
                return;
            m_imList.RemoveAt(idx);
            m_bModified = true;
        }

        public string GetAddr(int idx)
        {
            if (idx < 0 || idx >= m_imList.Count)
                return "";
            return m_imList[idx].addr;
        }

        public void SetLastSentItemStatus(string address, int bSuccess)
        {
            // The address is first reduced with HistItem.GetUserNameFromSipUri, and that result is
            // what must equal an item's addr.
            string addr = HistItem.GetUserNameFromSipUri(address);
            // Reverse walks a reversed sequence, so the list itself is unchanged and the break
            // stops at the newest match; older messages to the same address keep their status. The
            // modified flag is not set here.
            foreach (IMItem i in m_imList.Reverse()) {
                if (i.addr == addr) {
                    i.setSentStatus(bSuccess);
                    break;
                }
            }
        }

        public void RemapContactNames()
        {
            foreach (IMItem i in m_imList)
                i.mapContactName();
            // Marking the list modified makes the next Save write the remapped names.
            m_bModified = true;
        }

        public bool Load()
        {
            m_imList.Clear();

            if (!System.IO.File.Exists(App.Current.LSettings.msgXmlFile()))
                return false;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(App.Current.LSettings.msgXmlFile());
                XmlElement files = doc.DocumentElement;
                foreach (XmlNode n in files.ChildNodes)
                {
                    // Only "msg" children, as IMItem.Write stores them, are read, and entries
                    // whose Load fails are skipped.
                    if (n.Name == "msg")
                    {
                        IMItem imi = new IMItem();
                        if (imi.Load(n))
                            m_imList.Add(imi);
                    }
                }
            }
            catch (Exception e)
            {
                var msg = string.Format("Can't load IM messages.{0}{1}", Environment.NewLine, e.Message);
                System.Windows.MessageBox.Show(msg, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        public bool Save()
        {
            if (!m_bModified)
                return true;
            try
            {
                using (XmlWriter mWriter = XmlWriter.Create(App.Current.LSettings.msgXmlFile()))
                {
                    mWriter.WriteStartElement("imMsgs");
                    foreach (IMItem i in m_imList)
                        i.Write(mWriter);
                    mWriter.WriteEndElement();
                    mWriter.Close();
                }
            }
            catch (Exception e)
            {
                var msg = string.Format("Can't save IM messages.{0}{1}", Environment.NewLine, e.Message);
                System.Windows.MessageBox.Show(msg, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            m_bModified = false;
            return true;
        }
    }
}
