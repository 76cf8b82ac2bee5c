/*
 * Saves the rows of a working-set DataTable into the data folder's custom configuration XML, so
 * CustomFileConfigLoaderAgent can apply them later. OnActivate validates its settings, loads the
 * stored file for FileAbbreviation and looks for an UpdateRows or InsertRows element whose id is
 * UpdateID. If there is none, CreateUpdateNode builds one, creating the file's root element when
 * no file exists yet. Otherwise UpdateNode rewrites the element's content and attributes. In both
 * cases the whole document is written back through FileConfiguration.StoreCustomConfiguration.
 */
using System.Data;
using System.IO;
using System.Xml;

using Sage.AOF;

using Sage.Diagnostics;

namespace Sage.Business.CRE.SetupCentral
{
	public class CustomFileConfigUpdaterAgent : Agent
	{
		private CustomFileConfigType _updateType = CustomFileConfigType.CT_UPDATE;
		private string _dataSetName = "";
		private string _dataTableName = "";
		private string _fileAbbreviation = "";
		private string _updateID = "";
		private string _domainServiceName = "";
		private string _getDataCommand = "";
		private string _updateDataCommand = "";
		private string _serviceDataSetName = "";
		private string _serviceDataTableName = "";

		#region constructors

		public CustomFileConfigUpdaterAgent()
		{
		}
		#endregion

		protected override void OnActivate()
		{
			ArgumentValidator.ValidateNonEmptyString(
				this.DataSetName, "DataSetName", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.DataTableName, "DataTableName", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.FileAbbreviation, "FileAbbreviation", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.UpdateID, "UpdateID", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.DomainServiceName, "DomainServiceName", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.GetCommand, "GetCommand", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.UpdateCommand, "UpdateCommand", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.DomainServiceDataSetName, "DomainServiceDataSetName", this.GetType().ToString());
			ArgumentValidator.ValidateNonEmptyString(
				this.DomainServiceDataTableName, "DomainServiceDataTableName", this.GetType().ToString());

			// The DataSet must already be in the working set under DataSetName, for example placed
			// there by the loader agent, and must contain DataTableName.
			DataSet ds = (DataSet) ((WorkingSetV1)workingSet).GetValue(this.DataSetName);
			DataTable dt = ds.Tables[this.DataTableName];

			XmlNode fileConfigNode = FileConfiguration.GetCustomConfiguration(FileAbbreviation);

			XmlNode updateNode = null;
			if (fileConfigNode != null)
			{
				string sXPath = string.Format("//{0}[@id=\"{1}\"]", 
					this.UpdatesNodeType, this.UpdateID);
				updateNode = fileConfigNode.SelectSingleNode(sXPath);
			}

			if (updateNode == null)
			{
				// fileConfigNode is passed by ref because it may be null here and is replaced by a
				// newly built document.
				CreateUpdateNode(ref fileConfigNode, dt);
			}
			else
			{
				UpdateNode(updateNode, dt);
			}

			// The whole file is rewritten, even when only one element changed.
			FileConfiguration.StoreCustomConfiguration(FileAbbreviation, fileConfigNode);
		}

		/// <summary>
		/// Produces one of three outcomes depending on what already exists, and always leaves
		/// fileConfigNode holding the new element.
		/// </summary>
		private void CreateUpdateNode(ref XmlNode fileConfigNode, DataTable dt)
		{
			string sUpdate = CreateUpdateXml(dt);
			// It is possible that this this the first update we are doing and that no custom
			// configurations file exists yet
			if (fileConfigNode == null)
			{
				// Produces, for example, <FileConfiguration Abbreviation="X"><UpdateRows
				// ...>...</UpdateRows></FileConfiguration>, which is then parsed into a document.
				StringWriter outstream = new StringWriter();
				XmlTextWriter xmlWriter = new XmlTextWriter(outstream);
				xmlWriter.WriteStartElement("FileConfiguration");
				xmlWriter.WriteAttributeString("Abbreviation", this.FileAbbreviation);
				// The update text is already XML, so WriteRaw inserts it without escaping.
				xmlWriter.WriteRaw(sUpdate);
				xmlWriter.WriteEndElement();
				xmlWriter.Close();

				XmlDocument doc = new XmlDocument();
				doc.LoadXml(outstream.ToString());
				fileConfigNode = doc;
			}
			// It is also possible that the OuterXml configuration file exists, but does not
			// have this type of update yet.
			else if (fileConfigNode is XmlDocument)
			{
				XmlDocument doc = (XmlDocument) fileConfigNode;
				// Appending through InnerXml serializes the existing children and reparses them
				// together with the new element.
				doc.DocumentElement.InnerXml += sUpdate;
			}
			else
			{
				// Any other node kind gets the new element appended to its own content in the same
				// way.
				fileConfigNode.InnerXml += sUpdate;
			}	
		}

		/// <summary>
		/// Wraps the inner XML in the outer element, for example &lt;UpdateRows DataSetName="..."
		/// DataTableName="..." id="Main"&gt;...&lt;/UpdateRows&gt;; the id attribute is what the
		/// XPath lookups match.
		/// </summary>
		private string CreateUpdateXml(DataTable dt)
		{
			StringWriter outstream = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(outstream);

			xmlWriter.WriteStartElement(this.UpdatesNodeType);
			xmlWriter.WriteAttributeString("DataSetName", this.DomainServiceDataSetName);
			xmlWriter.WriteAttributeString("DataTableName", this.DomainServiceDataTableName);
			xmlWriter.WriteAttributeString("id", this.UpdateID);

			xmlWriter.WriteRaw(this.CreateUpdateInnerXml(dt));

			xmlWriter.WriteEndElement();
			xmlWriter.Close();

			return outstream.ToString();
		}

		/// <summary>
		/// Returns several sibling elements with no single root, so the result only fits into
		/// WriteRaw or InnerXml. The GetCommand names the service command that returns the DataSet,
		/// and the UpdateCommand names the one that takes it as input.
		/// </summary>
		private string CreateUpdateInnerXml(DataTable dt)
		{
			StringWriter outstream = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(outstream);
		
			xmlWriter.WriteStartElement("GetCommand");
			xmlWriter.WriteAttributeString("Service", this.DomainServiceName);
			xmlWriter.WriteAttributeString("Command", this.GetCommand);
			xmlWriter.WriteStartElement("ReturnParams");
			xmlWriter.WriteStartElement("ReturnParam");
			xmlWriter.WriteAttributeString("Name", this.DomainServiceDataSetName);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("UpdateCommand");
			xmlWriter.WriteAttributeString("Service", this.DomainServiceName);
			xmlWriter.WriteAttributeString("Command", this.UpdateCommand);
			xmlWriter.WriteStartElement("InputParams");
			xmlWriter.WriteStartElement("InputParam");
			xmlWriter.WriteAttributeString("Name", this.DomainServiceDataSetName);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();

			// One row element is written per row, in table order; an empty table leaves just the
			// two command elements.
			foreach (DataRow row in dt.Rows)
			{
				WriteUpdate(row, xmlWriter);
			}

			xmlWriter.Close();
			return outstream.ToString();
		}

		private void WriteUpdate(DataRow row, XmlTextWriter writer)
		{
			writer.WriteStartElement(this.UpdateNodeType);

			foreach (DataColumn column in row.Table.Columns)
			{
				// Each column name becomes an element name. Values go through ToString, so DBNull
				// is written as an empty string.
				writer.WriteElementString(column.ColumnName, row[column].ToString());
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Replaces all children of the matched element and then sets or adds its DataSetName and
		/// DataTableName attributes; the id attribute keeps its matched value.
		/// </summary>
		private void UpdateNode(XmlNode updateNode, DataTable dt)
		{
			updateNode.InnerXml = CreateUpdateInnerXml(dt);

			XmlAttribute attribNode = updateNode.Attributes["DataSetName"];
			if (attribNode == null)
			{
				attribNode = updateNode.OwnerDocument.CreateAttribute("DataSetName");
				attribNode.InnerText = this.DomainServiceDataSetName;
				updateNode.Attributes.Append(attribNode);
			}
			else
			{
				attribNode.InnerText = this.DomainServiceDataSetName;
			}

			attribNode = updateNode.Attributes["DataTableName"];
			if (attribNode == null)
			{
				attribNode = updateNode.OwnerDocument.CreateAttribute("DataTableName");
				attribNode.InnerText = this.DomainServiceDataTableName;
				updateNode.Attributes.Append(attribNode);
			}
			else
			{
				attribNode.InnerText = this.DomainServiceDataTableName;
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

		/// <summary>
		/// Element name for each row inside the UpdateRows or InsertRows element.
		/// </summary>
		private string UpdateNodeType
		{
			get
			{
				string name = "UpdateRow";
				if (this.ConfigType == CustomFileConfigType.CT_INSERT)
					name = "InsertRow";
				return name;
			}
		}

		#region Public Properties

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

		public string DomainServiceName
		{
			get { return _domainServiceName; }
			set { _domainServiceName = value; }
		}

		public string GetCommand
		{
			get { return _getDataCommand; }
			set { _getDataCommand = value; }
		}

		public string UpdateCommand
		{
			get { return _updateDataCommand; }
			set { _updateDataCommand = value; }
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
