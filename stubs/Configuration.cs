// Stand-in for the platform's configuration: the shared configuration location and a settings
// store kept in an XML file.
using System.IO;
using System.Xml;

namespace Sage.Configuration
{
	public static class LibraryManager
	{
		/// <summary>
		/// The shipped configuration, copied beside the built assemblies.
		/// </summary>
		public static string SharedConfigLocation
		{
			get
			{
				return Path.Combine(Path.GetDirectoryName(typeof(LibraryManager).Assembly.Location), "Config");
			}
		}
	}

	/// <summary>
	/// String and boolean values by path and key.
	/// </summary>
	public interface IDataStore
	{
		string GetValue(string path, string key);
		void SetValue(string path, string key, string value);
		bool GetBooleanValue(string path, string key);
		void SetValue(string path, string key, bool value);
	}

	/// <summary>
	/// A data store in one XML file; a missing string is "" and a missing boolean false.
	/// </summary>
	public class XmlFileDataStore : IDataStore
	{
		private string _fileName;

		public XmlFileDataStore(string fileName)
		{
			_fileName = fileName;
		}

		public string GetValue(string path, string key)
		{
			XmlElement element = Find(Load(), path, key);
			return element == null ? "" : element.InnerText;
		}

		public void SetValue(string path, string key, string value)
		{
			XmlDocument doc = Load();
			XmlElement element = Find(doc, path, key);
			if (element == null)
			{
				element = doc.CreateElement("Value");
				element.SetAttribute("Path", path);
				element.SetAttribute("Key", key);
				doc.DocumentElement.AppendChild(element);
			}
			element.InnerText = value;
			doc.Save(_fileName);
		}

		public bool GetBooleanValue(string path, string key)
		{
			return GetValue(path, key) == bool.TrueString;
		}

		public void SetValue(string path, string key, bool value)
		{
			SetValue(path, key, value.ToString());
		}

		private XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(_fileName))
				doc.Load(_fileName);
			else
				doc.LoadXml("<DataStore/>");
			return doc;
		}

		private static XmlElement Find(XmlDocument doc, string path, string key)
		{
			foreach (XmlElement element in doc.DocumentElement.ChildNodes)
			{
				if (element.GetAttribute("Path") == path && element.GetAttribute("Key") == key)
					return element;
			}
			return null;
		}
	}
}
