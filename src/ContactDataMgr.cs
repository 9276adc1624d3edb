using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows;
using System.Collections.ObjectModel;

namespace callaTor
{
	/// <summary>
	/// For managing caller id, contacts database and so on
	/// </summary>
	public class ContactDataMgr
	{
		/// <summary>
		/// Set by every successful add, rename or removal. Save does nothing while it is false.
		/// </summary>
		protected bool m_bModified = false;

		// The list of contacts
		private ObservableCollection<ContactItem> m_contList = new ObservableCollection<ContactItem>();

		public ObservableCollection<ContactItem> GetCollection()
		{
			return m_contList;
		}

		// Add the number/contact
		// Query for contact name if this number is not found
		public bool Add(string addr)
		{
			// Is there already a contact in the list?
			ContactItem c = FindNumber(addr);
			// A number already in the list is renamed rather than added again, so Add never
			// creates two entries for one number.
			bool bRes = (c != null) ? UpdateContactName(c, addr) : AddNewContact(addr);
			if (bRes)
			{
				// History and IM data are told to remap contact names so they reflect the change.
				App.Current.HistData.RemapContactNames();
				App.Current.IMData.RemapContactNames();
			}
			return bRes;
		}

		// Update the contact item with the new name
		protected bool UpdateContactName(ContactItem c1, string addr)
		{
			// Query for renaming
			string s = String.Format("Found contact '{0}' with phone number '{1}'.\nUpdate it with the new name?", c1.name, c1.number);
			MessageBoxResult mbRes = MessageBox.Show(s, "Add to contacts", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (mbRes == MessageBoxResult.No)
				return false;

			// Ask for contact name
			TransferWindow tw = new TransferWindow("Contact name", "Name for number: " + addr);
			bool? res = tw.ShowDialog();
			// Cancelling or closing the dialog gives false or null, and both abort without
			// changes.
			if (res == null || res.GetValueOrDefault() == false)
				return false;

			// Duplicate check
			ContactItem c2 = FindName(tw.textBoxAddr.Text);
			// Names stay unique across the list.
			if (c2 != null)
			{
				MessageBox.Show("Duplicate contact name", "Add to contacts", MessageBoxButton.OK, MessageBoxImage.Information);
				return false;
			}

			// Update the modified contact
			c1.name = tw.textBoxAddr.Text;
			// Raised by hand so the bound list view shows the new name.
			c1.NotifyPropertyChanged("name");
			m_bModified = true;
			return true;		// OK
		}

		// Add the new contact to the list
		protected bool AddNewContact(string addr)
		{
			// Ask for contact name
			TransferWindow tw = new TransferWindow("Contact name", "Name for number: " + addr);
			bool? res = tw.ShowDialog();
			if (res == null || res.GetValueOrDefault() == false)
				return false;

			// Duplicate check
			ContactItem c = FindName(tw.textBoxAddr.Text);
			if (c != null)
			{
				MessageBox.Show("Duplicate contact name", "Add to contacts", MessageBoxButton.OK, MessageBoxImage.Information);
				return false;
			}

			// Add to the list
			m_contList.Insert(0, new ContactItem(tw.textBoxAddr.Text, addr));
			m_bModified = true;
			return true;
		}

		// --------- Public interface

		public ContactItem FindNumber(string number)
		{
			// The first exact, case-sensitive match wins.
			foreach (ContactItem c in m_contList)
				if (c.number == number)
					return c;
			return null;
		}

		public ContactItem FindName(string name)
		{
			foreach (ContactItem c in m_contList)
				if (c.name == name)
					return c;
			return null;
		}

		public string GetContactName(string number)
		{
			ContactItem c = FindNumber(number);
			// An unknown number yields an empty string, not null.
			if (c == null)
				return "";
			return c.name;
		}

		// Remove independently from the view
		public void RemoveItem(int idx)
		{
			// An out-of-range index, including -1 when nothing is selected, is ignored.
			if (idx < 0 || idx >= m_contList.Count)
				return;
			m_contList.RemoveAt(idx);
			m_bModified = true;
			App.Current.HistData.RemapContactNames();
			App.Current.IMData.RemapContactNames();
		}

		public string GetAddr(int idx)
		{
			// Returns "" for a bad index, so callers check Length.
			if (idx < 0 || idx >= m_contList.Count)
				return "";
			return m_contList[idx].number;
		}

		// Load the list from disk
		public bool Load()
		{
			// Cleared first, so a missing or unreadable file leaves the list empty.
			m_contList.Clear();

			if (!File.Exists(App.Current.LSettings.contXmlFile()))
				return false;

			try
			{
				// Load all items from XML
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(App.Current.LSettings.contXmlFile());
				XmlElement oRoot = xmlDoc.DocumentElement;

				foreach (System.Xml.XmlNode node in oRoot.ChildNodes)
				{
					// Only <contact> elements are read, and items whose Load returns false are
					// dropped.
					if (node.Name != "contact")
						continue;
					ContactItem it = new ContactItem();
					if (it.Load(node))
						m_contList.Add(it);
				}
			}
			catch (Exception e)
			{
				string strMsg = String.Format("Can't load contacts.{0}{1}", Environment.NewLine, e.Message);
				MessageBox.Show(strMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			// Done loading
			return true;
		}

		// Save all contacts to xml file
		public bool Save()
		{
			if (!m_bModified)
				return true;

			try
			{
				// New XML document
				using (XmlWriter xmlWriter = XmlWriter.Create(App.Current.LSettings.contXmlFile()))
				{
					xmlWriter.WriteStartElement("ContactItems");

					// Write all items to XML
					foreach (ContactItem c in m_contList)
						c.Write(xmlWriter);

					xmlWriter.WriteEndElement();
					xmlWriter.Close();
				}
			}
			catch (Exception e)
			{
				string strMsg = String.Format("Can't save contacts.{0}{1}", Environment.NewLine, e.Message);
				MessageBox.Show(strMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			// Done saving
			m_bModified = false;
			return true;
		}
	}
}
