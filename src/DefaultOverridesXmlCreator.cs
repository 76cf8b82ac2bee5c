using System;
using System.Xml;
using System.IO;
using System.Threading;
using System.Collections.Specialized;

namespace Sage.Business.CRE.SetupCentral
{
	/// <summary>
	/// Records the default settings applied during setup in the default overrides XML file.
	/// </summary>
	public class DefaultOverridesXmlCreator : IFileCreationServiceMonitor
	{
		/// <summary>
		/// Constructor that loads the XML document from the configuration directory
		/// </summary>
		public DefaultOverridesXmlCreator()
		{
			_xmlDoc = new XmlDocument();
			DatabaseFolderSettings oSettings = new DatabaseFolderSettings();
			_sFileName = oSettings.DataFolderConfigFolder + DEF_DB_OVERRIDES;
			if (!File.Exists(_sFileName))
			{
				// A missing file is created with an empty root so later saves and selections have
				// a document element.
				_xmlDoc.LoadXml(DOCUMENT_ELEMENT);
				_xmlDoc.Save(_sFileName);
			}
			else
			{
				_xmlDoc.Load(_sFileName);
			}
		}

		/// <summary>
		/// Gets a XmlDocument contains the setting of this class.
		/// </summary>
		public XmlDocument SettingsDocument
		{
			get
			{
				return _xmlDoc;
			}
		}

		private static string SupportingFilesFolderPath
		{
			get
			{
				return Path.Combine(Sage.Configuration.LibraryManager.SharedConfigLocation, @"CRE\SetupCentral\Supporting Files");
			}
		}	

		#region Public Methods

		/// <summary>
		/// Writes a single node to the XmlDocument(and the config file).
		/// </summary>
		public void WriteSingleNode(string strTaskId, XmlNode sNode)
		{
			if (sNode != null)
			{
				if (!string.IsNullOrEmpty(strTaskId))
				{
					if (sNode.Attributes[MASTER_ATTRIB_SEQ] != null)
					{
						if (sNode.Attributes[MASTER_ATTRIB_NAME] != null)
						{
							if (sNode.Attributes[MASTER_ATTRIB_DESC] != null)
							{
								// Add node to the XML doc.
								AddNode(strTaskId, sNode);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the Abbreviation specific XML file.
		/// </summary>
		public string GetAbbreviationSpecificXmlFile(string strTaskId)
		{
			// Object to hold an xml document which will be later
			// stored in specific XML file for an Abbreviation.
			XmlDocument xmlDoc = new XmlDocument();

			// This is the path of temporary folder file will be created.
			string strFile = Path.Combine(Path.GetTempPath(), String.Format(
				"{0}DefaultSettings.xml", strTaskId));

			// Delete the existing file to overwrite it with new one.
			try
			{
				if(File.Exists(strFile))
					File.Delete(strFile);
			}
			catch(Exception)
			{
				// Issue 10240: There are potential Catches
				// Process is cannot access the file because it is being used by another process.
			}
			
			// IF file is not in temporary folder then create one.
			if (!File.Exists(strFile))
			{
				try
				{
					// Select the root node
					XmlNode sRootNode = _xmlDoc.SelectSingleNode(ROOT_NODE + strTaskId);
					if (sRootNode != null)
					{
						// Tokens are replaced in the cached document itself, so the replaced text
						// is written to the overrides file on the next save.
						ReplaceCustomDescriptions(sRootNode);
						// Save the section on the document element.
						xmlDoc.LoadXml(String.Format(STYLESHEETLINE, 
							SupportingFilesFolderPath + DEF_DB_OVERRIDES_CSS) +
							sRootNode.OuterXml);
						xmlDoc.Save(strFile);
					}
				}
				catch(Exception)
				{
					// Issue 10240: There are potential Catches
					// Process is cannot access the file because it is being used by another process.
				}
			}

			// Check whether file is now exists or not.
			// If not, then return the address of an about black page.
			if (!File.Exists(strFile))
			{
				// about:blank is returned for a missing section or a failed write, so the caller
				// can always navigate to the result.
				strFile = "about:blank";
			}

			// Return the full path file name
			return strFile;
		}
		#endregion
		
		#region Private Methods

		/// <summary>
		/// This function adds the node to the XmlDocument.
		/// </summary>
		/// <param name="xNode">Xml Node to add in the doc.</param>
		private void AddNode(string strTaskId, XmlNode xNode)
		{
			// Callers must ensure the Seq, Name and Description attributes exist, because the
			// element builds below read them without checks.
			if(xNode == null) return;

			// Select the root node
			XmlNode sRootNode = _xmlDoc.SelectSingleNode(ROOT_NODE + strTaskId);			

			// First check the root node exists or not
			// If not exists, then create the new root node and
			// add to the list of Sections in XmlDoc
			if (sRootNode == null)
			{
				sRootNode = _xmlDoc.CreateElement(strTaskId);
				_xmlDoc.DocumentElement.AppendChild(sRootNode);
			}

			// Check, are the same type of strings alerady present in the Root node or not.
			if (!KeyExistsInNode(strTaskId, xNode.Name))
			{
				XmlElement newNode = _xmlDoc.CreateElement(DEFAULT_SETTING_ELEMENT);

				XmlAttribute att = _xmlDoc.CreateAttribute(SETTING_IDENTIFIER_ATTRIBUTE);
				att.Value = xNode.Name;
				newNode.Attributes.Append(att);

				// Seq element.
				XmlNode sSeqNode = _xmlDoc.CreateElement(SEQ_ELEMENT);
				sSeqNode.InnerText = xNode.Attributes[MASTER_ATTRIB_SEQ].Value;
				// Append newely created node to the created section.
				newNode.AppendChild(sSeqNode);

				// Name element.
				XmlNode sNameNode = _xmlDoc.CreateElement(NAME_ELEMENT);
				sNameNode.InnerText = xNode.Attributes[MASTER_ATTRIB_NAME].Value;
				// Append newely created node to the created section.
				newNode.AppendChild(sNameNode);

				// Description element.
				XmlNode sDescNode = _xmlDoc.CreateElement(DESC_ELEMENT);
				sDescNode.InnerText = xNode.Attributes[MASTER_ATTRIB_DESC].Value;
				// Append newely created node to the created section.
				newNode.AppendChild(sDescNode);

				// New settings are placed by Seq so the section stays in ascending order; example:
				// with Seq 1 and 5 present, Seq 3 goes after 1.
				XmlNode nodeInsertAfter = PreviousNode(strTaskId, xNode.Attributes[MASTER_ATTRIB_SEQ].Value);
				// If node doesn't exist, then add node before the FirstChild, else add it after the node
				if (nodeInsertAfter == null)
				{
					nodeInsertAfter = sRootNode.FirstChild;
					// InsertBefore a null first child appends, which covers an empty task element.
					sRootNode.InsertBefore(newNode, nodeInsertAfter);
				}
				else
				{
					sRootNode.InsertAfter(newNode, nodeInsertAfter);
				}
			}

			// Save to the Config XML file
			_xmlDoc.Save(_sFileName);
		}

		private bool KeyExistsInNode(string strTaskId, string sKey)
		{
			XmlElement root = _xmlDoc.DocumentElement;
			XmlNode node = root.SelectSingleNode(
				string.Format("{0}{1}/{2}[@{3}='{4}']"
				, ROOT_NODE 
				, strTaskId
				, DEFAULT_SETTING_ELEMENT
				, SETTING_IDENTIFIER_ATTRIBUTE
				, sKey));
			return (node != null);
		}

		/// <summary>
		/// This method returns the previous node according to the sequence.
		/// </summary>
		/// <param name="sSeq">Sequence number of the element.</param>
		/// <returns>Xml Node.</returns>
		private XmlNode PreviousNode(string strTaskId, string sSeq)
		{
			XmlElement root = _xmlDoc.DocumentElement;
			XmlNode node = root.SelectSingleNode(ROOT_NODE + strTaskId);
			XmlNode prevNode = null;
			if (node != null)
			{
				foreach (XmlNode child in node.ChildNodes)
				{
					foreach (XmlNode elements in child.ChildNodes)
					{
						if (elements.Name == SEQ_ELEMENT)
						{
							// Seq values must be integers, or Parse throws; existing entries are
							// assumed to be sorted already.
							if (Int32.Parse(elements.InnerText) < Int32.Parse(sSeq))
							{
								prevNode = child;
							}
							else
							{
								// Stops at the first entry with an equal or higher Seq, so an
								// equal Seq is placed before the existing entry.
								return prevNode;
							}
						}
					}
				}
			}
			return prevNode;

		}

		private static bool NodeAppliesForCurrentCulture(XmlNode node)
		{
			bool returnValue = true;
			XmlNodeReader nodeReader = new XmlNodeReader(node);
			nodeReader.MoveToContent();
			// A node without a Cultures attribute applies in every culture; otherwise the current
			// culture name must exactly match one listed name.
			if(!string.IsNullOrEmpty(nodeReader[CULTURES_ATTRIBUTE]))
			{
				returnValue = false;
				string[] cultures = nodeReader[CULTURES_ATTRIBUTE].Split(',');
				foreach(string culture in cultures)
				{
					if(Thread.CurrentThread.CurrentCulture.Name == culture.Trim())
					{
						returnValue = true;
						break;
					}
				}
			}
			return returnValue;
		}

		private void ApplyDefaultSettings(StringCollection defaultSettingNames, XmlNode baseNode)
		{
			// The leading // searches the whole document of baseNode, not just the subtree of
			// baseNode.
			XmlNodeList defaultSettingsListNode = baseNode.SelectNodes("//" + DEFAULT_SETTING_ATTRIBUTE);
			if(defaultSettingsListNode != null && defaultSettingsListNode.Count > 0)
			{
				foreach(XmlNode defaultSettingsNode in defaultSettingsListNode)
				{
					foreach(XmlNode settings in defaultSettingsNode.ChildNodes)
					{
						XmlNodeReader settingsReader = new XmlNodeReader(settings);
						settingsReader.MoveToContent();
						if(settingsReader[MASTER_ATTRIB_APP] != null && settingsReader[MASTER_ATTRIB_APP].Length > 0)
						{
							// Matching is by element name against the names from the processed
							// node, and is case sensitive.
							if(defaultSettingNames.Contains(settingsReader.Name))
							{
								// Verify there isn't a culture on the node that requires not applying this setting
								if(NodeAppliesForCurrentCulture(settings))
								{
									// The App attribute value becomes the task element name under
									// which the setting is filed.
									AddNode(settingsReader[MASTER_ATTRIB_APP], settings);
								}
							}
						}
					}
				}
			}
		}
		// Swap out custom description tokens
		private static void ReplaceCustomDescriptions(XmlNode node)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				foreach (XmlNode elements in child.ChildNodes)
				{
					if(elements.Name == NAME_ELEMENT || elements.Name == DESC_ELEMENT)
					{
						elements.InnerText = GlobalUtilities.ReplaceCustomTokens(elements.InnerText);
					}
				}
			}
		}

		/// <summary>
		/// Monitoring the applied nodes during file(s) creation.
		/// </summary>
		/// <param name="strXmlNode">Contains string of Xml Nodes that were applied on configuration files.</param>
		/// <param name="baseNode">Xml Node holding the default settings.</param>
		/// <param name="overrideLevel">Server/Accounting Database/Common Data</param>
		public void MonitorAppliedNodes(string strXmlNode, XmlNode baseNode, OverrideLevels overrideLevel)
		{
			if(String.IsNullOrEmpty(strXmlNode))
			{
				return;
			}
			
			// set a document with the applied nodes
			XmlDocument appliedNodesDocument = new XmlDocument();
			appliedNodesDocument.LoadXml(strXmlNode);

			// select the node list if processed nodes isn't null
			XmlNode nodeProcessedListNode = appliedNodesDocument.SelectSingleNode("//NodesProcessed");
			if(nodeProcessedListNode != null)
			{
				// For each processed node, the comma separated names in its
				// DefaultSettings attribute are applied from the base node, e.g.
				// <NodesProcessed>
				// <NodeProcessed DefaultSettings="VendorDiscounts,PPDDiscountRate,VendorFlag,...."/>
				// </NodesProcessed>
				foreach(XmlNode nodeProcessed in nodeProcessedListNode.ChildNodes)
				{
					XmlNodeReader nodeProcessedReader = new XmlNodeReader(nodeProcessed);
					nodeProcessedReader.MoveToContent();
					if(nodeProcessedReader[DEFAULT_SETTING_ATTRIBUTE] != null && nodeProcessedReader[DEFAULT_SETTING_ATTRIBUTE].Length > 0)
					{
						StringCollection defaultSettingNames = new StringCollection();
						// Example: "VendorDiscounts, PPDDiscountRate" gives the two names
						// VendorDiscounts and PPDDiscountRate after trimming.
						string[] defaultOverridesArray = nodeProcessedReader[DEFAULT_SETTING_ATTRIBUTE].Split(',');
						foreach(string defaultOverridesValue in defaultOverridesArray)
						{
							defaultSettingNames.Add(defaultOverridesValue.Trim());
						}
						ApplyDefaultSettings(defaultSettingNames, baseNode);
					}
				}
			}
		}
		#endregion

		#region Instance Variables

		private XmlDocument _xmlDoc;		
		private string _sFileName;

		#endregion

		#region Constant Variables

		// The string value of custom default overrides file
		private const string DEF_DB_OVERRIDES = "\\DefDbOverrides.xml";
		private const string DEF_DB_OVERRIDES_CSS = "\\DefDbOverrides.css";
		
		private const string ROOT_NODE = "//DefaultOverrides//";

		private const string STYLESHEETLINE = "<?xml-stylesheet href='{0}' type='text/css'?>";
		private const string DOCUMENT_ELEMENT = "<DefaultOverrides></DefaultOverrides>";	

		private const string CULTURES_ATTRIBUTE = "Cultures";

		// The string values for the default setting elements
		private const string SEQ_ELEMENT = "SEQ";
		private const string NAME_ELEMENT = "NAME";
		private const string DESC_ELEMENT = "DESC";
		
		private const string MASTER_ATTRIB_SEQ = "Seq";
		private const string MASTER_ATTRIB_NAME = "Name";
		private const string MASTER_ATTRIB_DESC = "Description";
		private const string MASTER_ATTRIB_APP = "App";
		
		private const string SETTING_IDENTIFIER_ATTRIBUTE = "ID";
		private const string DEFAULT_SETTING_ELEMENT = "DefaultSetting";
		private const string DEFAULT_SETTING_ATTRIBUTE = "DefaultSettings";

		#endregion
	}
}
