/*
 * Fills a working-set DataSet for a custom file configuration, then applies any rows previously
 * saved for it. OnActivate checks its settings and asks
 * DataFolderConfigurationService:BuildDataTable to build the table from the listed columns of the
 * source table. When the custom configuration file holds an UpdateRows or InsertRows element whose
 * id matches, that element is passed to a shared update or insert command. The finished table is
 * renamed and the DataSet is stored in the working set under DataSetName, where
 * CustomFileConfigUpdaterAgent later reads it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Xml;

using Sage.AOF;

using Sage.Configuration;
using Sage.Diagnostics;

using Sage.Business.AOF;
using Sage.Data.AOF;

using Sage.Data.CRE;

namespace Sage.Business.CRE.SetupCentral
{



	public class CustomFileConfigLoaderAgent : Agent
	{
		private CustomFileConfigType _updateType = CustomFileConfigType.CT_UPDATE;
		private string _sourceTableName = "";
		private string _dataSetName = "";
		private string _dataTableName = "";
		private string _fileAbbreviation = "";
		private string _updateID = "";
		/// <summary>
		/// Filled by callers through the Columns property, which has no setter.
		/// </summary>
		private StringCollection _dataTableColumnNames = new StringCollection();
		private string _serviceDataSetName = "";
		private string _serviceDataTableName = "";

		#region constructors

		public CustomFileConfigLoaderAgent()
		{
		}
		#endregion

		protected override void OnActivate()
		{
			// Every setting must be non-empty, and Columns must hold at least one name, before any
			// service call is made.
			ArgumentValidator.ValidateNonEmptyString(
				this.DataSetName, "DataSetName", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.DataTableName, "DataTableName", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.FileAbbreviation, "FileAbbreviation", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.UpdateID, "UpdateID", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.SourceTableName, "SourceTableName", this.GetType().ToString());
			ArgumentValidator.ValidateMinIntegerValue(this.Columns.Count, "Columns", 
				this.GetType().ToString(), 1);
			ArgumentValidator.ValidateNonEmptyString(
				this.DomainServiceDataSetName, "DomainServiceDataSetName", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.DomainServiceDataTableName, "DomainServiceDataTableName", this.GetType().ToString());

			Hashtable parameters = new Hashtable();
			parameters.Add("TableColumns", this.Columns);
			parameters.Add("SourceTableName", this.SourceTableName);
			parameters.Add("DataSetName", this.DataSetName);
			// The domain service names its table DomainServiceDataTableName; the table is renamed
			// to DataTableName only at the end of OnActivate.
			parameters.Add("DataTableName", this.DomainServiceDataTableName);
			// A DataSet left in the working set by an earlier activation is passed in, keyed by
			// the domain service's own DataSet name.
			if (((WorkingSetV1)this.workingSet).Contains(this.DataSetName))
			{
				parameters.Add(this.DomainServiceDataSetName, ((WorkingSetV1)this.workingSet).GetValue(this.DataSetName));
			}

			EntityService service = new EntityService((AccountingConnectionInfo)EntityService.GetDefaultConnection(this.workingSet));

			Hashtable results = service.ExecuteAndReturn(
				"DataFolderConfigurationService:BuildDataTable", parameters, 
				new string[] {this.DataSetName});

			// The results are keyed by the name requested in the return list above.
			DataSet ds = (DataSet) results[this.DataSetName];
			DataTable dt = ds.Tables[this.DomainServiceDataTableName];
			dt.BeginLoadData();
			// In insert mode a blank row is added and accepted, so it already exists as an
			// unchanged row before any saved data is applied.
			if (this.ConfigType == CustomFileConfigType.CT_INSERT)
			{
				dt.Rows.Add(dt.NewRow());
				dt.AcceptChanges();
			}
			
			XmlNode fileConfigNode = FileConfiguration.GetCustomConfiguration(FileAbbreviation);

			// Okay - if the XmlConfigFile has some stored data, we apply that now
			if (fileConfigNode != null)
			{
				// With UpdateID "Main" in update mode, this builds //UpdateRows[@id="Main"], which
				// matches the first such element anywhere in the file.
				string sXPath = string.Format("//{0}[@id=\"{1}\"]", 
					this.UpdatesNodeType, this.UpdateID);
				XmlNode updateNode = fileConfigNode.SelectSingleNode(sXPath);
				if (updateNode != null)
				{
					// The same hashtable is reused for the second call; only the node and the
					// DataSet are passed to it.
					parameters.Clear();
					parameters.Add(this.WorkingSetNodeName, updateNode);
					parameters.Add(this.DomainServiceDataSetName, ds);
					service.Execute(this.CommandName, parameters);
				}
			}

			// Load mode stays on across the command call above and ends only after any saved rows
			// are applied.
			dt.EndLoadData();
			ds.Tables[this.DomainServiceDataTableName].TableName = this.DataTableName;
			((WorkingSetV1)workingSet).SetValue(this.DataSetName, ds);
		}

		/// <summary>
		/// These three properties switch names on ConfigType: CT_INSERT selects the Insert forms
		/// and any other value selects the Update forms. UpdatesNodeType must match the element
		/// name written by CustomFileConfigUpdaterAgent.
		/// </summary>
		private string CommandName
		{
			get
			{
				string name = "SharedBusinessCommands:SimpleUpdateFromXml";
				if (this.ConfigType == CustomFileConfigType.CT_INSERT)
					name = "SharedBusinessCommands:SimpleInsertFromXml";
				return name;
			}
		}

		private string WorkingSetNodeName
		{
			get
			{
				string name = "UpdateRowsNode";
				if (this.ConfigType == CustomFileConfigType.CT_INSERT)
					name = "InsertRowsNode";
				return name;
			}
		}

		private string UpdatesNodeType
		{
			get
			{
				string name = "UpdateRows";
				if (this.ConfigType == CustomFileConfigType.CT_INSERT)
					name = "InsertRows";
				return name;
			}
		}

		#region Public Properties

		public string SourceTableName
		{
			get { return _sourceTableName; }
			set { _sourceTableName = value; }
		}

		public StringCollection Columns
		{
			get 
			{ 
				return _dataTableColumnNames; 
			}
		}

		public string DataSetName
		{
			get { return _dataSetName; }
			set { _dataSetName = value; }
		}

		public string DataTableName
		{
			get { return _dataTableName; }
			set { _dataTableName = value; }
		}

		public string FileAbbreviation
		{
			get { return _fileAbbreviation; }
			set { _fileAbbreviation = value; }
		}

		public string UpdateID
		{
			get { return _updateID; }
			set { _updateID = value; }
		}

		public string DomainServiceDataSetName
		{
			get { return _serviceDataSetName; }
			set { _serviceDataSetName = value; }
		}

		public string DomainServiceDataTableName
		{
			get { return _serviceDataTableName; }
			set { _serviceDataTableName = value; }
		}

		public CustomFileConfigType ConfigType
		{
			get { return _updateType; }
			set { _updateType = value; }
		}

		#endregion
	}
}
