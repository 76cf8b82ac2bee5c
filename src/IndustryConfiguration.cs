using System;
using System.Data;
using System.Xml;
using System.Collections;
using System.IO;

using Sage.Data.MetaData;
using Sage.Data.AOF;
using Sage.Diagnostics;
using Sage.Business.AOF;

using Sage.Configuration;
using Sage.Data.CRE;
using Sage.Business.CRE.FormattingService;
using Sage.CRE.GeneralLedger.Public;

namespace Sage.Business.CRE.SetupCentral
{
	/// <summary>
	/// This class is used to parse the existing industry xml files and provide meta information as a result.
	/// </summary>
	public class IndustryConfiguration
	{	
		/// <summary>
		/// Constructor for the Industry Configuration class
		/// </summary>
		public IndustryConfiguration()
		{
		}

		/// <summary>
		/// Get the industry configuration datatable
		/// </summary>
		public DataTable Industries
		{
			get
			{
				return GetIndustries();
			}
		}

		/// <summary>
		/// Get the account lists for the selected industry
		/// </summary>
		public DataSet AccountLists
		{
			get
			{
				return GetAccountLists();
			}
		}

		/// <summary>
		/// Get the cost code lists for the selected industry
		/// </summary>
		public DataSet CostCodeLists
		{
			get
			{
				return GetCostCodeLists();
			}
		}

		/// <summary>
		/// Get the Example Cost Account lists for the selected industry
		/// </summary>
		public DataSet ExampleCostAccountLists
		{
			get
			{
				return GetExampleCostAccountLists();
			}
		}

		/// <summary>
		/// Gets the file path from the local configuration directory where the industry templates can be found
		/// </summary>
		public static string ReferenceFilesBasePath
		{
			get
			{
				return IndustryConfigFolder;
			}
		}

		/// <summary>
		/// Function to get the industry configuration XML file
		/// </summary>
		/// <returns>Returns an XmlNode</returns>
		public XmlNode IndustryConfigNode
		{
			get
			{
				XmlDocument xmlDoc = null;
				// Returns null when the selected industry file is missing, so callers that select
				// on the result will throw rather than get an empty match.
				string sIndustryFilePath = Path.Combine(IndustryConfigFolder, SelectedIndustryFile);
				if (File.Exists(sIndustryFilePath))
				{
					xmlDoc = new XmlDocument();
					xmlDoc.Load(sIndustryFilePath);
				}
				return xmlDoc;
			}
		}

		/// <summary>
		/// Gets or sets the value for the selected industry
		/// </summary>
		public string SelectedIndustry
		{
			get
			{
				return _dfs.DataStore.GetValue(_industrySettingsPath, _selectedIndustryKey);
			}
			set
			{
				_dfs.DataStore.SetValue(_industrySettingsPath,_selectedIndustryKey,value);
			}			
		}

		/// <summary>
		/// This method is used to parse the industry xml for the specified filename
		/// </summary>
		/// <returns>XmlNode</returns>
		public XmlNode GetFileConfiguration(string strFileAbbr)
		{
			ArgumentValidator.ValidateNonEmptyString(strFileAbbr, "file abbreviation", GetType().Name);
		
			// The abbreviation is placed inside the quotes as is, so a value containing an
			// apostrophe breaks the XPath.
			string sFileConfigPath = string.Format("//FileConfiguration[@Abbreviation='{0}']", strFileAbbr);
			return this.IndustryConfigNode.SelectSingleNode(sFileConfigPath);

		}
		/// <summary>
		/// This method is used to apply the account format to the AccountFormat table
		/// </summary>
		/// <param name="accountingConnection">Connection information for the entity services</param>
		public void ApplyAccountFormat(IConnectionInfo accountingConnection)
		{
			ApplyFormat(accountingConnection, "//AccountFormat/Reference", "", GLServiceConstants.AccountCustomFieldCode);
		}
		
		/// <summary>
		/// This method is used to apply the job format to the setup file
		/// </summary>
		/// <param name="accountingConnection">Connection information for the entity services</param>
		/// <param name="strFormatId">A string expression containing the unique ID of this format</param>
		public void ApplyJobFormat(IConnectionInfo accountingConnection, string strFormatId)
		{
			// Job and contract formats share the same JobFormats reference and differ only in the
			// inner node searched and the field code.
			ApplyFormat(accountingConnection, "//JobFormats/" + strFormatId, "//JobFormat", 16);
		}
		
		/// <summary>
		/// This method is used to apply the cost code format to the setup file
		/// </summary>
		/// <param name="accountingConnection">Connection information for the entity services</param>
		/// <param name="strFormatId">A string expression containing the unique ID of this format</param>
		public void ApplyCostCodeFormat(IConnectionInfo accountingConnection, string strFormatId)
		{
			ApplyFormat(accountingConnection, "//CostCodeFormats/" + strFormatId, "", 18);
		}
		
		/// <summary>
		/// This method is used to apply the contract format to the Contract table
		/// </summary>
		/// <param name="accountingConnection">Connection information for the entity services</param>
		/// <param name="strFormatId">A string expression containing the unique ID of this format</param>
		public void ApplyContractFormat(IConnectionInfo accountingConnection, string strFormatId)
		{
			ApplyFormat(accountingConnection, "//JobFormats/" + strFormatId, "//ContractFormat", 303);
		}

		private DataSet GetAccountLists()
		{
			if(_accountLists == null)
			{
				_accountLists = new DataSet();
				// Lists are parsed once and cached; changing SelectedIndustry afterwards does not
				// refresh them.
				ParseNodeLists(_accountLists, "AccountLists", "AccountList");

				if(_accountLists.Tables.Contains("Account"))
				{
					// Columns are added when absent so the required-field and metadata checks
					// below can index them without throwing.
					EnsureAllColumns(_accountLists.Tables["Account"], "Account", "Title", "AccountType", "AccountTypeEnum");
					// Maps list columns to GLM_MASTER_BASE_ACCOUNT columns; AccountType has no
					// entry, so it is never checked against the metadata.
					Hashtable columnMap = new Hashtable();
					columnMap.Add("Account", "BSBASE");
					columnMap.Add("Title", "BSTITLE");
					columnMap.Add("AccountTypeEnum", "BSTYPE");

					ValidateLists(_accountLists.Tables["Account"], "AccountList_ID", "Account",
						columnMap,
						new string[]{"Account", "Title", "AccountType", "AccountTypeEnum"},
						"GLM_MASTER_BASE_ACCOUNT");
				}
					
			}

			return _accountLists;
		}
			

		private DataSet GetCostCodeLists()
		{
			if(_costCodeLists == null)
			{
				_costCodeLists = new DataSet();
				ParseNodeLists(_costCodeLists, "CostCodeLists", "CostCodeList");
				
				if(_costCodeLists.Tables.Contains("CostCode"))
				{
					EnsureAllColumns(_costCodeLists.Tables["CostCode"], "SPHASE", "SPDESC", "SPGPHAS", "SPUDESC", "SPCAT1", "SPCAT2", "SPCAT3", "SPCAT4", "SPCAT5", "SPCAT6");
					// A null column map makes ValidateAgainstMetadata map every column to the
					// same-named metadata column.
					ValidateLists(_costCodeLists.Tables["CostCode"], "CostCodeList_ID", "SPHASE", null, 
						new string[]{"SPHASE", "SPDESC"},
						"JCM_MASTER_STANDARD_COST_CODE");
				}
			}

			return _costCodeLists;
		}

		private static void EnsureAllColumns(DataTable dt, params string[] columnNames)
		{
			foreach(string columnName in columnNames)
			{
				EnsureColumn(dt, columnName);
			}
		}

		private static void EnsureColumn(DataTable dt, string colName)
		{
			if(!dt.Columns.Contains(colName))
			{
				dt.Columns.Add(colName);
			}
		}

		private DataSet GetExampleCostAccountLists()
		{
			if (_exampleCostAccountLists == null)
			{
				DataSet exampleCostAccountLists = new DataSet();
				// Example lists are returned as read, with no trimming, duplicate removal or
				// metadata check.
				ParseNodeLists(exampleCostAccountLists, "ExampleCostAccountLists", "AccountList");
				// Cached only after a full read, so a read that throws is tried again on the next call.
				_exampleCostAccountLists = exampleCostAccountLists;
			}
			return _exampleCostAccountLists;
		}


		private void ParseNodeLists(DataSet ds, string rootNodeType, string listNodeType)
		{
			XmlDocument xmlDoc = new XmlDocument();
			string industryFilePath = Path.Combine(IndustryConfigFolder, SelectedIndustryFile);
			// Load throws if the resolved industry file is missing, and SelectNodes throws if the
			// root node is absent.
			xmlDoc.Load(industryFilePath);
			XmlNode rootNode = xmlDoc.SelectSingleNode(string.Format("//{0}", rootNodeType));
			XmlNodeList listNodes = rootNode.SelectNodes(string.Format("./{0}", listNodeType));

			foreach (XmlNode node in listNodes)
			{
				// Every list node is read into the same DataSet, so rows from all lists share one
				// table and are told apart by the generated list ID column.
				AddRecordsFromNode(ds, node);
			}
    
			// Now walk through the reference list nodebase
			XmlNodeList refNodes = rootNode.SelectNodes("./Reference");
			foreach (XmlNode refNode in refNodes)
			{
				// A Reference node without a Filespec attribute throws here.
				string sFileSpec = refNode.Attributes["Filespec"].InnerText;
				if (sFileSpec.Length > 0)
				{
					// Add this path the the value
					string[] listFiles = Directory.GetFiles(IndustryConfigFolder, sFileSpec);
					foreach (string sFile in listFiles)
					{
						XmlDocument refDoc = new XmlDocument();
						refDoc.Load(sFile);
						XmlNodeList refListNodes = refDoc.SelectNodes(string.Format("//{0}", listNodeType));
						foreach (XmlNode refListNode in refListNodes)
						{
							AddRecordsFromNode(ds, refListNode);
						}
					}
				}
			}
		}

		private static void AddRecordsFromNode(DataSet ds, XmlNode node)
		{
			XmlNodeReader nodeReader = new XmlNodeReader(node);
			try
			{
				// Read the XmlNode ignoring the schema if there is one.
				ds.ReadXml(nodeReader);
				
			}
			catch
			{
				EventLogger.WriteMessage(typeof(IndustryConfiguration).ToString(),string.Format("IndustryConfiguration failed to parse the following XmlNode for providing list information:\n\n{0}",node.Name),MessageType.Error);
			}
		}


		/// <summary>
		/// Cleans each list: trims values, removes rows with an empty, duplicate or missing key or required field, and checks the values against the metadata.
		/// </summary>
		private void ValidateLists(DataTable dt, String listGroupColumn, string uniqueIDColumn, Hashtable columnMap, string[] requiredColumns, string metaDataTableName)
		{
			// Rows with a null group ID are never selected, so they skip every cleaning step.
			ArrayList listGroups = GetUniqueValues(dt.Rows, listGroupColumn);
			foreach (object listGroup in listGroups)
			{
				// The group value is not quoted; this relies on the generated list IDs being
				// numeric.
				DataRow[] rows = dt.Select(
					string.Format("{0} = {1}", listGroupColumn, listGroup),
					string.Format("{0} ASC", uniqueIDColumn));
				if (rows != null && rows.Length > 0)
				{
					TrimExtraWhitespaceAndRemoveNonPrintableChars(rows);
					RemoveBadRows(rows, uniqueIDColumn, requiredColumns);
					// Metadata checks run after bad rows are deleted; deleted rows stay in the
					// array, and reading them throws inside the per-row catch, which deletes them
					// again.
					ValidateAgainstMetadata(rows, dt.Columns, columnMap, uniqueIDColumn, metaDataTableName);
				}
			}
		}

		private static ArrayList GetUniqueValues(DataRowCollection rows, string columnId)
		{
			ArrayList returnValue = new ArrayList();
			foreach (DataRow row in rows)
			{
				if (row[columnId] != System.DBNull.Value && !returnValue.Contains(row[columnId]))
				{
					returnValue.Add(row[columnId]);
				}
			}
			return returnValue;
		}

		private static void TrimExtraWhitespaceAndRemoveNonPrintableChars(DataRow[] rows)
		{
			foreach (DataRow row in rows)
			{
				foreach (DataColumn column in row.Table.Columns)
				{
					if (column.DataType == typeof(String))
					{
						// Null string cells become an empty string here, so the required-field
						// check then treats them as missing.
						row[column] = RemoveNonPrintableChars(row[column].ToString().Trim());
					}
				}
			}
		}

		private static string RemoveNonPrintableChars(string rawString)
		{
			string returnValue = "";
			for (int i = 0; i < rawString.Length; i++)
			{
				if (!BadChar(Convert.ToInt32(rawString[i])))
				{
					// Example: "A\tB" keeps the tab because 9 to 13 are allowed, while a character
					// of 127 or above is dropped, including accented letters.
					returnValue += rawString[i].ToString();
				}
			}
			return returnValue;
		}

		// Determine if this is an un-printable character
		private static bool BadChar(Int32 c)
		{
			// Code 27 is also allowed; all other control codes below 32 and everything from 127 up
			// count as bad.
			if ((c <= 8) || (c >= 14 && c <= 26) || (c >= 28 && c <= 31) || (c >= 127))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rows are expected in key order; the first row with a given key is kept and later
		/// duplicates are deleted.
		/// </summary>
		private static void RemoveBadRows(DataRow[] rows, string uniqueIDColumn, string[] requiredFields)
		{
			ArrayList uniqueVals = new ArrayList();
			foreach (DataRow row in rows)
			{
				if (row[uniqueIDColumn] == System.DBNull.Value
					|| row[uniqueIDColumn].ToString() == string.Empty
					|| uniqueVals.Contains(row[uniqueIDColumn])
					|| RowMissingRequiredField(row, requiredFields))
				{
					row.Delete();
				}
				else
				{
					uniqueVals.Add(row[uniqueIDColumn]);
				}
			}
		}

		private static bool RowMissingRequiredField(DataRow row, string[] requiredFields)
		{
			bool returnValue = false;
			foreach (string field in requiredFields)
			{
				if (row[field] == System.DBNull.Value
					|| row[field].ToString() == string.Empty)
				{
					returnValue = true;
					break;
				}
			}
			return returnValue;
		}

		private void ValidateAgainstMetadata(DataRow[] rows, DataColumnCollection tableColumns, Hashtable columnMap, string uniqueIDColumn, string metaDataTableName)
		{
			if(columnMap == null)
			{
				columnMap = new Hashtable();
				foreach(DataColumn column in tableColumns)
				{
					columnMap.Add(column.ColumnName, column.ColumnName);
				}
			}

			foreach(DataRow row in rows)
			{
				try
				{
					foreach(string name in columnMap.Keys)
					{
						if (row[name] != System.DBNull.Value)
						{
							IDataField fieldInfo = GetFieldInfo(
								metaDataTableName,
								columnMap[name].ToString());
							if(fieldInfo != null)
							{
								if(fieldInfo.DataType == typeof(string))
								{
									// Example: with a ColumnSize of 10, a 12-character title is
									// cut to its first 10 characters, while a 12-character key
									// deletes the whole row.
									if(row[name].ToString().Length > fieldInfo.ColumnSize)
									{
										if(name == uniqueIDColumn)
										{
											// The loop carries on over the deleted row, and the
											// next access throws, which the catch below handles.
											row.Delete();
										}
										else
										{
											row[name] = row[name].ToString().Substring(0,fieldInfo.ColumnSize);
										}
									}
								}
								else if (fieldInfo.NumItems > 0 && fieldInfo.ListData != null && fieldInfo.ListData.Tables.Count > 0)
								{
									// A value not found among the list Ids is replaced by the
									// field's initial value rather than dropping the row.
									DataRow[] listRows = fieldInfo.ListData.Tables[0].Select(string.Format("Id='{0}'",row[name].ToString().Replace("'", "''")));
									if(listRows.Length == 0)
									{
										row[name] = fieldInfo.InitialValue;
									}
								}
							}
						}
					}

				} 
				catch
				{
					row.Delete();
				}
			}
		}

		private IDataField GetFieldInfo(string metaDataTableName, string strColumnName)
		{
			if(_metaDataLoader == null)
			{
				// The loader is created lazily and reused for every field lookup.
				_metaDataLoader = new MetaDataLoader();
			}

			IDataField returnValue = null;
			IMetaDataTable metaDataTable =  _metaDataLoader.GetMetaData(metaDataTableName,MetaDataLoader.ConnectionType.Accounting);
			if (metaDataTable != null) 
			{
				returnValue = metaDataTable[strColumnName];
			}
			return returnValue;
		}

		private DataTable GetIndustries()
		{
			if(_industries == null)
			{
				_industries = new DataTable("Industries");
				_industries.Columns.Add(new DataColumn(IndustryName_Column));			
				_industries.Columns.Add(new DataColumn(IndustryId_Column));
				_industries.Columns.Add(new DataColumn(IndustryFile_Column));
				// The sort applies only to DefaultView; Rows keeps the file order.
				_industries.DefaultView.Sort = string.Format("{0} ASC",IndustryName_Column);

				string[] paths = Directory.GetFiles(IndustryConfigFolder,"*.xml");
				foreach(string path in paths)
				{
					// Load the document to get the elements
					XmlDocument industryXmlDoc = new XmlDocument();
					industryXmlDoc.Load(path);
					XmlNodeReader industryNodeReader = new XmlNodeReader(industryXmlDoc);
					industryNodeReader.MoveToContent();
					// Files whose root element lacks a Name or Id attribute are left out of the
					// list.
					if(!string.IsNullOrEmpty(industryNodeReader["Name"]) && !string.IsNullOrEmpty(industryNodeReader["Id"]))
					{
						_industries.Rows.Add(new object[] {industryNodeReader["Name"],industryNodeReader["Id"],Path.GetFileName(path)});
					}
				}
			}

			return _industries;
		}

		/// <summary>
		/// Returns the path for where the industry files are located
		/// </summary>
		private static string IndustryConfigFolder
		{
			get
			{
				return Path.Combine(LibraryManager.SharedConfigLocation, @"CRE\SetupCentral\Industries");
			}
		}

		private string SelectedIndustryFile
		{
			get
			{
				// Other.xml is used when nothing is selected or the stored ID matches no industry.
				string returnValue = "Other.xml";

				if(!string.IsNullOrEmpty(SelectedIndustry))
				{
					DataTable dtIndustries = GetIndustries();
					if(dtIndustries != null)
					{
						foreach(DataRow row in dtIndustries.Rows)
						{
							// If several files share an ID, the last one in the list wins.
							if(row[IndustryId_Column].ToString() == SelectedIndustry)
							{
								returnValue = row[IndustryFile_Column].ToString();
							}
						}
					}
				}

				return returnValue;
			}
		}

		private static void ApplyFormat(IConnectionInfo accountingConnection, string formatReferenceXPath, string internalNode, int fieldCode)
		{
			// The connection must be an AccountingConnectionInfo or this cast throws.
			FormattingService.FormattingService formattingService = new FormattingService.FormattingService((AccountingConnectionInfo)accountingConnection);
			DataTable dt = formattingService.GetSectionsForFieldCode(fieldCode);
			
			if(dt != null)
			{
				// Returns null when the reference or its file is missing, and the SelectSingleNode
				// calls below then throw.
				XmlNode node = GetFormatNode(formatReferenceXPath);

				// Grab the entity service
				EntityService ent = new EntityService(accountingConnection);

				// A single section row is taken to be the empty placeholder, so it is deleted and
				// the template rows are inserted instead.
				if(dt.Rows.Count == 1) // If there's 0 or > 1 it can't be the nulls
				{
					// Delete the nulls
					dt.Rows[0].Delete();

					// Do the inserts
					XmlNode insertNode = node.SelectSingleNode(internalNode + "//InsertRows");
					if(insertNode != null)
					{
						XmlNodeReader insertRowNodeReader = new XmlNodeReader(insertNode);
						insertRowNodeReader.MoveToContent();

						Hashtable commandParams = new Hashtable();
						commandParams.Add("InsertRowsNode", insertNode);
						// The reader's DataTableName attribute names the key under which the
						// command receives the section table.
						commandParams.Add(insertRowNodeReader["DataTableName"], dt);
						ent.Execute("SharedBusinessCommands:SimpleInsertFromXml", commandParams);
					}

				}
				else
				{
					XmlNode updateFormatTableNode = node.SelectSingleNode(internalNode + "//UpdateRows");
					if(updateFormatTableNode != null)
					{
						XmlNodeReader updateRowNodeReader = new XmlNodeReader(updateFormatTableNode);
						updateRowNodeReader.MoveToContent();
						Hashtable commandParams = new Hashtable();
						commandParams.Add("UpdateRowsNode", updateFormatTableNode);
						commandParams.Add(updateRowNodeReader["DataTableName"], dt);
						ent.Execute("SharedBusinessCommands:SimpleUpdateFromXml", commandParams);
					}
				}

				// Save off the changes
				formattingService.SaveSections(dt);
			} 
		}

		private static XmlNode GetFormatNode(string formatReferenceXPath)
		{
			XmlDocument returnValue = null;
			
			ConfigurationService configurationService = new ConfigurationService();
			// This goes through a new ConfigurationService, not this instance, so the selected
			// industry is read from its settings.
			XmlNode refNode = configurationService.Industry.IndustryConfigNode.SelectSingleNode(formatReferenceXPath);
			if(refNode != null)
			{
				XmlNodeReader refNodeReader = new XmlNodeReader(refNode);
				refNodeReader.MoveToContent();
				if(!string.IsNullOrEmpty(refNodeReader["Filespec"]))
				{
					string path = Path.Combine(ReferenceFilesBasePath, refNodeReader["Filespec"]);
					if(File.Exists(path))
					{
						returnValue = new XmlDocument();
						returnValue.Load(path);
					}
				}
			}
			return returnValue;
		}

		private DataSet _accountLists;
		private DataSet _costCodeLists;
		private DataSet _exampleCostAccountLists;
		private DataTable _industries;

		private DatabaseFolderSettings _dfs = new DatabaseFolderSettings();

		private MetaDataLoader _metaDataLoader;
		private const string _selectedIndustryKey = "SelectedIndustry";
		private const string _industrySettingsPath = "IndustrySettings";
		#region Datatable columns

		public const string IndustryName_Column = "IndustryName";
		public const string IndustryId_Column = "IndustryId";
		public const string IndustryFile_Column = "IndustryFile";

		#endregion
	}
}
