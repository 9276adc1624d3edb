/*
 * Checks the history, contact and message item classes. Node parses an XML string into its root
 * element. Write runs an item's Write method into an in-memory XmlWriter and returns the text.
 * Together they let a test round-trip an item: Write's output goes through Node and then into
 * Load. The last test opens the assembly's compiled WPF resources and checks that each status
 * picture URI, once its pack prefix is removed and it is lower-cased, names an embedded resource.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Text;
using System.Xml;
using Xunit;

namespace callaTor.Tests
{
    // Only the parts that load without WPF: nothing here may touch App, a Window or MessageBox.
    public class ItemsTests
    {
        internal static XmlElement Node(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        internal static string Write(System.Action<XmlWriter> write)
        {
            StringBuilder sb = new StringBuilder();
            // Omitting the declaration leaves the returned text as just the written element.
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                write(writer);
            return sb.ToString();
        }

        [Fact]
        public void GetUserNameFromSipUri_TakesTheDisplayNameOrTheUserPart()
        {
            // A quoted display name wins. Without one, the user part before @ is taken, with or
            // without angle brackets. A bare number comes back whole.
            Assert.Equal("John Doe", HistItem.GetUserNameFromSipUri("\"John Doe\" <sip:1001@host.example>"));
            Assert.Equal("1001", HistItem.GetUserNameFromSipUri("<sip:1001@host.example>"));
            Assert.Equal("1001", HistItem.GetUserNameFromSipUri("1001@host.example"));
            Assert.Equal("5551234", HistItem.GetUserNameFromSipUri("5551234"));
            // A quote that is never closed makes the whole input come back unchanged.
            Assert.Equal("\"John <sip:1001@host.example>", HistItem.GetUserNameFromSipUri("\"John <sip:1001@host.example>"));
        }

        [Fact]
        public void ContactItem_WriteThenLoad_KeepsNameAndNumber_AndNeedsAName()
        {
            ContactItem loaded = new ContactItem();
            // The element written for Alice and 1002 loads into a fresh item, and Load reports
            // success.
            Assert.True(loaded.Load(Node(Write(new ContactItem("Alice", "1002").Write))));
            Assert.Equal("Alice", loaded.name);
            Assert.Equal("1002", loaded.number);

            // An element with a number but no name fails to load.
            Assert.False(new ContactItem().Load(Node("<contact number=\"1002\"/>")));
        }

        [Fact]
        public void IMItem_SentStatus_IsStoredAsItsNumber()
        {
            IMItem item = new IMItem { addr = "1003", message = "hi", time = "now" };
            // Send status 0 maps to eNoAnswer and 1 to eSent, and status holds the enum's integer
            // value.
            item.setSentStatus(0);
            Assert.Equal((int)IMItem.Status.eNoAnswer, item.status);
            item.setSentStatus(1);
            Assert.Equal((int)IMItem.Status.eSent, item.status);

            XmlElement msg = Node(Write(item.Write));
            Assert.Equal("msg", msg.Name);
            // The msg element stores that integer, not the enum name.
            Assert.Equal(((int)IMItem.Status.eSent).ToString(), msg.GetAttribute("status"));
        }

        [Fact]
        public void StatusPictures_AreEmbeddedWhereTheirPackUrisLook()
        {
            // WPF keeps a Resource item in <assembly>.g.resources under its lower-case path.
            HashSet<string> keys = new HashSet<string>();
            using (ResourceReader reader = new ResourceReader(typeof(HistItem).Assembly.GetManifestResourceStream("callaTor.g.resources")))
                foreach (DictionaryEntry entry in reader)
                    keys.Add((string)entry.Key);

            List<string> uris = new List<string>();
            foreach (string status in new[] { "IEst", "ICan", "IMis", "OEst", "OCan", "ONoAns" })
                uris.Add(new HistItem { status = status }.statusImage);
            foreach (int status in System.Enum.GetValues(typeof(IMItem.Status)))
                uris.Add(new IMItem { status = status }.statusImage);

            foreach (string uri in uris)
                Assert.Contains(uri.Substring("pack://application:,,,/".Length).ToLowerInvariant(), keys);
        }
    }
}
