/*
 * Finds the file specification XML files in the Setup Central Files folder, and reads and writes
 * each data folder's custom configuration files. Specifications are indexed by the Abbreviation
 * attribute of their root element; ReadFileSpecifications scans them once per instance and they
 * are loaded on request. Custom configurations are kept as one file per abbreviation, named
 * <abbreviation>.xml, in the data folder's configuration folder. They are read and written through
 * the static methods that the two agents call.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

using Sage.Configuration;

namespace Sage.Business.CRE.SetupCentral
{
	public class FileConfiguration
	{
		private StringCollection _availableFileSpecifications;
		private Hashtable _configFileMap;

		#region Public Methods and Properties

		public StringCollection FileSpecifications
		{
			get
			{
				ReadFileSpecifications();
				return _availableFileSpecifications;
			}
		}

		/// <summary>
		/// An unknown abbreviation gives an empty path, so the result is null rather than an
		/// exception.
		/// </summary>
		public XmlNode GetFileConfiguration(string fileAbbreviation)
		{
			XmlNode specsNode = null;
			string specPath = GetConfigFilePath(fileAbbreviation);
			if (specPath.Length > 0)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(specPath);
				specsNode = doc;
			}
			return specsNode;
		}

		/// <summary>
		/// Returns null when no custom file has been saved yet; the updater agent relies on this to
		/// create a new file.
		/// </summary>
		public static XmlNode GetCustomConfiguration(string fileAbbreviation)
		{
			XmlNode returnNode = null;
			if (File.Exists(GetCustomFileConfigPath(fileAbbreviation)))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(GetCustomFileConfigPath(fileAbbreviation));
				returnNode = doc;
			}
			return returnNode;
		}

		/// <summary>
		/// The existing file is deleted and the node's OuterXml is written out in full.
		/// </summary>
		public static void StoreCustomConfiguration(string fileAbbreviation, XmlNode fileConfigurationNode)
		{
			if (File.Exists(GetCustomFileConfigPath(fileAbbreviation)))
			{
				File.Delete(GetCustomFileConfigPath(fileAbbreviation));
			}

			StreamWriter writer = File.CreateText(GetCustomFileConfigPath(fileAbbreviation));
			writer.Write(fileConfigurationNode.OuterXml);
			writer.Flush();
			writer.Close();
		}
		#endregion

		private static string FileConfigurationFolder
		{
			get
			{
				return ConfigurationService.SetupCentralFilesFolder;
			}
		}

		#region private helpers

		private static string GetCustomFileConfigPath(string fileAbbreviation)
		{
			// A new DatabaseFolderSettings is created on each call, so the path follows whatever
			// configuration folder it reports at that moment.
			DatabaseFolderSettings dfs = new DatabaseFolderSettings();
			return Path.Combine(dfs.DataFolderConfigFolder, fileAbbreviation + ".xml");
		}

		private string GetConfigFilePath(string fileAbbreviation)
		{
			ReadFileSpecifications();
			string path = "";
			if (_configFileMap.Contains(fileAbbreviation))
			{
				path = (string) _configFileMap[fileAbbreviation];
			}
			return path;
		}

		private void ReadFileSpecifications()
		{
			if (_availableFileSpecifications == null)
			{
				StringCollection fileSpecifications = new StringCollection();
				_configFileMap = new Hashtable();
				string[] sFiles = Directory.GetFiles(FileConfigurationFolder, "*.xml");
				foreach (string sFileName in sFiles)
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(sFileName);
					XmlNodeReader reader = new XmlNodeReader(doc);
					reader.MoveToContent();

					// Root elements without an Abbreviation are skipped; a duplicate abbreviation
					// throws from Hashtable.Add and abandons the scan.
					if (!string.IsNullOrEmpty(reader["Abbreviation"]))
					{
						fileSpecifications.Add(reader["Abbreviation"]);
						_configFileMap.Add(reader["Abbreviation"], sFileName);
					}
				}
				// Cached only after a full read, so a read that throws is tried again on the next call.
				_availableFileSpecifications = fileSpecifications;
			}
		}
		#endregion
	}
}
