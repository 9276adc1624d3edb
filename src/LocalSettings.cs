using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace callaTor
{
    /// <summary>
    /// Holds the SIP login and the window state. Each section is stored as one child element of the
    /// settings root, matched by its Name.
    /// </summary>
    public class LocalSettings
    {
        // --------- Users settings ---------
        public class SipAccessData : IBaseSettingData
        {
            public string Name { get { return "sipAccessData"; } }
            public string Domain = m_defaultSipDomain;
            public string User = String.Empty;
            public string Pass = String.Empty;
            public bool RememberMe;

            /// <summary>
            /// Every attribute must be present, because a missing one throws and LocalSettings.Load
            /// reports it. An empty Domain falls back to the default domain. Pass is stored encrypted
            /// for the current Windows user; a value that does not decrypt, such as a password stored
            /// in plain text, is read as it is.
            /// </summary>
            public void Load(XmlNode n)
            {
                Domain = n.Attributes["Domain"].InnerText;
                User = n.Attributes["User"].InnerText;
                Pass = UnprotectPass(n.Attributes["Pass"].InnerText);
                RememberMe = Convert.ToBoolean(n.Attributes["RememberMe"].InnerText);
                if (Domain == "")
                    Domain = m_defaultSipDomain;
            }

            /// <summary>
            /// Writes every attribute that Load reads, adding those the node lacks.
            /// </summary>
            public void Save(XmlNode n)
            {
                XmlElement e = (XmlElement)n;
                e.SetAttribute("Domain", Domain);
                e.SetAttribute("User", User);
                e.SetAttribute("Pass", ProtectPass(Pass));
                e.SetAttribute("RememberMe", Convert.ToString(RememberMe));
            }

            static string ProtectPass(string pass)
            {
                byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(pass), null, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(data);
            }

            static string UnprotectPass(string stored)
            {
                try
                {
                    byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                    return Encoding.UTF8.GetString(data);
                }
                catch (Exception)
                {
                    return stored;
                }
            }

            public string BuildUri()
            {
                return String.Format("{0}@{1}", User, Domain);
            }
        }

        // --------- Application window state ---------
        public class AppWndStateData : IBaseSettingData
        {
            public string Name { get { return "wndState"; } }
            public double Top;
            public double Left;
            public double Height;
            public double Width;
            public bool Maximized;

            public void Load(XmlNode n)
            {
                Top = Convert.ToDouble(n.Attributes["Top"].InnerText);
                Left = Convert.ToDouble(n.Attributes["Left"].InnerText);
                Height = Convert.ToDouble(n.Attributes["Height"].InnerText);
                Width = Convert.ToDouble(n.Attributes["Width"].InnerText);
                Maximized = Convert.ToBoolean(n.Attributes["Maximized"].InnerText);
            }

            public void Save(XmlNode n)
            {
                // Values are cast to int before writing, so 120.7 is stored and reloaded as 120.
                // Attributes the node lacks are added.
                XmlElement e = (XmlElement)n;
                e.SetAttribute("Top", Convert.ToString((int)Top));
                e.SetAttribute("Left", Convert.ToString((int)Left));
                e.SetAttribute("Height", Convert.ToString((int)Height));
                e.SetAttribute("Width", Convert.ToString((int)Width));
                e.SetAttribute("Maximized", Convert.ToString(Maximized));
            }

            /// <summary>
            /// Fields start at 0, so a zero height or width means no usable size was loaded.
            /// </summary>
            public bool IsActual()
            {
                return (Height != 0) && (Width != 0);
            }
        }

        public SipAccessData SipAccess { get { return m_sipAccessData; } }
        public AppWndStateData AppWndState { get { return m_appWndStateData; } }
        SipAccessData m_sipAccessData = new SipAccessData();
        AppWndStateData m_appWndStateData = new AppWndStateData();

        // --------- Constructor ---------

        public LocalSettings()
        {
            string szBaseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The path ends with a separator so file names can be appended directly, as in
            // ...\callaTor\settings.xml.
            m_homePath = szBaseDir + @"\" + m_homeFolderName + @"\";

            // Create path in Documents & Settings
            System.IO.Directory.CreateDirectory(m_homePath);

            // Vector for a list of all settings
            m_listAllSettings = new List<IBaseSettingData>();
            // Load and Save handle only the sections listed here; elements with any other name are
            // skipped.
            m_listAllSettings.Add(m_sipAccessData);
            m_listAllSettings.Add(m_appWndStateData);
        }

        // --------- Public methods ---------

        public string phoneCfgFile() { return m_homePath + m_phoneCfgFileName; }
        public string settingsXmlFile() { return m_homePath + m_settingsFileName; }
        public string histXmlFile() { return m_homePath + m_histFileName; }
        public string msgXmlFile() { return m_homePath + m_msgFileName; }
        public string contXmlFile() { return m_homePath + m_contFileName; }
        public string homePath() { return m_homePath; }

        // Load all settings from XML file
        public bool Load()
        {
            // A missing file returns false without a message, and the field defaults stay in
            // place.
            if (!File.Exists(settingsXmlFile()))
                return false;

            try
            {
                // Load all settings from XML
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(settingsXmlFile());
                XmlElement oRoot = xmlDoc.DocumentElement;
                foreach (System.Xml.XmlNode settingNode in oRoot.ChildNodes)
                {
                    // Matching is by element name, so <wndState> goes to AppWndStateData.
                    IBaseSettingData i = m_listAllSettings.Find(p => p.Name == settingNode.Name);
                    if (i != null)
                        i.Load(settingNode);
                }
            }
            catch (Exception e)
            {
                string strMsg = String.Format("Can't load application settings.{0}{1}", Environment.NewLine, e.Message);
                MessageBox.Show(strMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Sections loaded before the error keep their new values.
                return false;
            }

            // Done loading
            return true;
        }

        // Save all settings to xml file
        public bool Save()
        {
            // Doesn't exist? Create a new file for storing settings
            if (!File.Exists(settingsXmlFile()))
                createNewXml();

            try
            {
                // Load XML
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // The existing file is reloaded and rewritten, so elements not handled here are
                // kept as they are.
                xmlDoc.Load(settingsXmlFile());
                XmlElement oRoot = xmlDoc.DocumentElement;

                // Save all settings categories, adding the section of any the file lacks
                foreach (IBaseSettingData i in m_listAllSettings)
                {
                    XmlNode settingNode = oRoot[i.Name] ?? oRoot.AppendChild(xmlDoc.CreateElement(i.Name));
                    i.Save(settingNode);
                }

                // Write XML
                xmlDoc.Save(settingsXmlFile());
            }
            catch (Exception e)
            {
                string strMsg = String.Format("Can't save application settings.{0}{1}", Environment.NewLine, e.Message);
                MessageBox.Show(strMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Done saving
            return true;
        }

        // --------- IBaseSettings interface ---------
        public interface IBaseSettingData
        {
            string Name { get; }
            void Load(XmlNode n);
            void Save(XmlNode n);
        }

        // Private variables
        private string m_homePath;
        private List<IBaseSettingData> m_listAllSettings;

        // Folder
        readonly string m_settingsFileName = "settings.xml";
        readonly string m_histFileName = "callHist.xml";
        readonly string m_contFileName = "contacts.xml";
        readonly string m_msgFileName = "imMsgs.xml";
        readonly string m_phoneCfgFileName = "phoneCfg.ini";
        readonly string m_homeFolderName = "callaTor";
        static readonly string m_defaultSipDomain = "192.168.0.150";

        /// <summary>
        /// Writes only an empty &lt;Settings&gt; root element; Save adds the sections.
        /// </summary>
        private void createNewXml()
        {
            XmlWriter xmlWriter = XmlWriter.Create(settingsXmlFile());
            xmlWriter.WriteStartElement("Settings");
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
        }
    }
}
