/*
 * Holds one contact's name and number, read from an XML node's attributes and written back as a
 * contact element with the same two attributes.
 */
using System.Xml;
using System.ComponentModel;

namespace callaTor
{
    public class ContactItem : INotifyPropertyChanged
    {
        public ContactItem()
        {
        }

        public ContactItem(string name, string addr)
        {
            this.name   = name;
            this.number = addr;
        }

        public bool Load(XmlNode n)
        {
            foreach (XmlAttribute attr in n.Attributes)
            switch (attr.Name)
            {
                case "name":   name   = attr.InnerText; break;
                case "number": number = attr.InnerText; break;
            }
            // Unknown attributes are ignored; the result is true only if a non-empty name was
            // found, while number may stay null.
            return !string.IsNullOrEmpty(name);
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement("contact");
            writer.WriteAttributeString("name",   name);
            writer.WriteAttributeString("number", number);
            writer.WriteEndElement();
        }

        // accessor properties
        public string   name   { get; set; }
        public string   number { get; set; }
        public string   statusImage
        {
           // Every contact returns the same image URI.
           get { return "pack://application:,,,/Images/Contact.png";  }
        }

        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        // update notification
        public void NotifyPropertyChanged(string propertyName = "")
        {
            // The auto-properties do not raise this themselves, so bindings update only when a
            // caller invokes this method.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
