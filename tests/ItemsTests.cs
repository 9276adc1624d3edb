using System.IO;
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
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                write(writer);
            return sb.ToString();
        }

        [Fact]
        public void GetUserNameFromSipUri_TakesTheDisplayNameOrTheUserPart()
        {
            Assert.Equal("John Doe", HistItem.GetUserNameFromSipUri("\"John Doe\" <sip:1001@host.example>"));
            Assert.Equal("1001", HistItem.GetUserNameFromSipUri("<sip:1001@host.example>"));
            Assert.Equal("1001", HistItem.GetUserNameFromSipUri("1001@host.example"));
            Assert.Equal("5551234", HistItem.GetUserNameFromSipUri("5551234"));
            Assert.Equal("\"John <sip:1001@host.example>", HistItem.GetUserNameFromSipUri("\"John <sip:1001@host.example>"));
        }

        [Fact]
        public void ContactItem_WriteThenLoad_KeepsNameAndNumber_AndNeedsAName()
        {
            ContactItem loaded = new ContactItem();
            Assert.True(loaded.Load(Node(Write(new ContactItem("Alice", "1002").Write))));
            Assert.Equal("Alice", loaded.name);
            Assert.Equal("1002", loaded.number);

            Assert.False(new ContactItem().Load(Node("<contact number=\"1002\"/>")));
        }

        [Fact]
        public void IMItem_SentStatus_IsStoredAsItsNumber()
        {
            IMItem item = new IMItem { addr = "1003", message = "hi", time = "now" };
            item.setSentStatus(0);
            Assert.Equal((int)IMItem.Status.eNoAnswer, item.status);
            item.setSentStatus(1);
            Assert.Equal((int)IMItem.Status.eSent, item.status);

            XmlElement msg = Node(Write(item.Write));
            Assert.Equal("msg", msg.Name);
            Assert.Equal(((int)IMItem.Status.eSent).ToString(), msg.GetAttribute("status"));
        }
    }
}
