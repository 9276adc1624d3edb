/*
 * Keeps the call history as an observable list, newest entry first, for views to bind to, and
 * stores it in the XML file named by the app settings. Add, RemoveItem and RemoveAll set a
 * modified flag. Save writes a "HistItems" root holding each item's own Write output and then
 * clears the flag, and it skips writing entirely while the flag is unset. Load rebuilds the list
 * from the "hist" children of that file's root element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace callaTor {
    public class HistDataMgr
    {
        private ObservableCollection<HistItem> m_histList = new ObservableCollection<HistItem>();
        /// <summary>
        /// Set by every edit and cleared only by a successful Save; Load and RemapContactNames
        /// leave it as it is.
        /// </summary>
        private bool m_bModified = false;

        public ObservableCollection<HistItem> GetCollection()
        {
            return m_histList;
        }

        public bool Add(HistItem newItem)
        {
            // Index 0 keeps the newest call on top, so Find, which scans from the front, returns
            // the most recent entry for an address.
            m_histList.Insert(0, newItem);
            m_bModified = true;
            return true;
        }

        public HistItem Find(string addr)
        {
            foreach (HistItem i in m_histList)
                if (i.addr == addr)
                    return i;
            return null;
        }

        public void RemoveAll()
        {
            m_histList.Clear();
            m_bModified = true;
        }

        public void RemoveItem(int idx)
        {
            if (idx < 0 || idx >= m_histList.Count)
                return;
            m_histList.RemoveAt(idx);
            m_bModified = true;
        }

        public string GetAddr(int idx)
        {
            // An out-of-range index, such as -1 from a list with no selection, gives an empty
            // string rather than throwing.
            if (idx < 0 || idx >= m_histList.Count)
                return "";
            return m_histList[idx].addr;
        }

        public void RemapContactNames()
        {
            foreach (HistItem i in m_histList)
                i.mapContactName();
            // Add and remove a dummy item to refresh the display
            HistItem t = new HistItem();
            m_histList.Add(t);
            m_histList.Remove(t);
        }

        public bool Load()
        {
            // The list is emptied before the file check, so a missing file leaves an empty history
            // and returns false.
            m_histList.Clear();

            if (!System.IO.File.Exists(App.Current.LSettings.histXmlFile()))
                return false;

            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the parser from fetching external entities or DTDs while
                // loading.
                doc.XmlResolver = null;
                doc.Load(App.Current.LSettings.histXmlFile());
                XmlElement files = doc.DocumentElement;
                foreach (XmlNode n in files.ChildNodes)
                {
                    if (n.Name == "hist")
                    {
                        HistItem hi = new HistItem();
                        if (hi.Load(n))
                            m_histList.Add(hi);
                    }
                }
            }
            catch (Exception e)
            {
                var msg = string.Format("Can't load calls history.{0}{1}", Environment.NewLine, e.Message);
                System.Windows.MessageBox.Show(msg, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // Items read before the failure stay in the list.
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
                using (XmlWriter mWriter = XmlWriter.Create(App.Current.LSettings.histXmlFile()))
                {
                    mWriter.WriteStartElement("HistItems");
                    foreach (HistItem i in m_histList)
                        i.Write(mWriter);
                    mWriter.WriteEndElement();
                    mWriter.Close();
                }
            }
            catch (Exception e)
            {
                var msg = string.Format("Can't save calls history.{0}{1}", Environment.NewLine, e.Message);
                System.Windows.MessageBox.Show(msg, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
            m_bModified = false;
            return true;
        }
    }
}
