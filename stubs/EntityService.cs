// Stand-in for the platform's business server: runs the "Service:Command" commands that the
// library sends, on XML data files in the connection's data folder (see MetaData.xml).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;

using Sage.AOF;
using Sage.Data.AOF;
using Sage.Data.CRE;
using Sage.Data.MetaData;

namespace Sage.Business.AOF
{
	public class EntityService
	{
		private IConnectionInfo _connection;

		public EntityService(IConnectionInfo connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// The connection of a workflow: the current accounting connection.
		/// </summary>
		public static IConnectionInfo GetDefaultConnection(WorkingSetV1 workingSet)
		{
			return CurrentConnectionInfo.GetAccountingInfo();
		}

		public void Execute(string command)
		{
			Execute(command, new Hashtable());
		}

		public void Execute(string command, Hashtable parameters)
		{
			Run(command, parameters, new string[0]);
		}

		public Hashtable ExecuteAndReturn(string command, Hashtable parameters, string name)
		{
			return ExecuteAndReturn(command, parameters, new string[] {name});
		}

		/// <summary>
		/// Runs the command and returns its results by name.
		/// </summary>
		public Hashtable ExecuteAndReturn(string command, Hashtable parameters, string[] names)
		{
			return Run(command, parameters, names);
		}

		#region Commands

		private Hashtable Run(string command, Hashtable parameters, string[] names)
		{
			Hashtable results = new Hashtable();
			switch (command)
			{
				case "DataFolderConfigurationService:FileExists":
					results["FileExists"] = File.Exists(Path.Combine(_connection.DataFolder,
						string.Format("{0}.{1}", parameters["@filename"], parameters["@extension"])));
					return results;
				case "DataFolderConfigurationService:BuildDataTable":
					results[parameters["DataSetName"]] = BuildDataTable(parameters);
					return results;
				case "SharedBusinessCommands:SimpleUpdateFromXml":
					ApplyRows((XmlElement) parameters["UpdateRowsNode"], parameters);
					return results;
				case "SharedBusinessCommands:SimpleInsertFromXml":
					ApplyRows((XmlElement) parameters["InsertRowsNode"], parameters);
					return results;
				case "SharedBusinessCommands:XmlDataUpdates":
				case "SharedBusinessCommands:XmlDataUpdates_TrialRun":
					results["XmlNodesProcessed"] = XmlDataUpdates((XmlNode) parameters["XmlDataUpdatesNode"],
						command.EndsWith("_TrialRun"));
					return results;
			}

			string[] parts = command.Split(':');
			XmlElement service = (XmlElement) MetaDataLoader.Document.SelectSingleNode(
				string.Format("//DataService[@Name='{0}']", parts[0]));
			if (service != null && parts.Length == 2)
			{
				string fileName = Path.Combine(_connection.DataFolder, service.GetAttribute("File"));
				switch (parts[1])
				{
					case "CreateFile":
						EmptyDataSet(service).WriteXml(fileName, XmlWriteMode.WriteSchema);
						return results;
					case "GetData":
						DataSet ds = new DataSet();
						if (File.Exists(fileName))
							ds.ReadXml(fileName, XmlReadMode.ReadSchema);
						else
							ds = EmptyDataSet(service);
						foreach (string name in names)
						{
							results[name] = ds;
						}
						return results;
					case "SaveData":
						foreach (object value in parameters.Values)
						{
							if (value is DataSet)
								((DataSet) value).WriteXml(fileName, XmlWriteMode.WriteSchema);
						}
						return results;
				}
			}
			throw new ArgumentException(string.Format("Unknown command: {0}", command));
		}

		/// <summary>
		/// A data set with one blank, unchanged row of the requested columns that the source
		/// table has.
		/// </summary>
		private static DataSet BuildDataTable(Hashtable parameters)
		{
			string sourceTableName = (string) parameters["SourceTableName"];
			IMetaDataTable source = new MetaDataLoader().GetMetaData(sourceTableName, MetaDataLoader.ConnectionType.Accounting);
			if (source == null)
				throw new ArgumentException(string.Format("Unknown table: {0}", sourceTableName));

			DataTable table = new DataTable((string) parameters["DataTableName"]);
			foreach (string column in (StringCollection) parameters["TableColumns"])
			{
				IDataField field = source[column];
				if (field != null)
					table.Columns.Add(column, field.DataType);
			}
			table.Rows.Add(table.NewRow());
			table.AcceptChanges();

			DataSet ds = new DataSet((string) parameters["DataSetName"]);
			ds.Tables.Add(table);
			return ds;
		}

		/// <summary>
		/// Writes the UpdateRow or InsertRow children of the node into the table it names; each
		/// InsertRow adds a row after the placeholder rows are removed, UpdateRow n sets row n.
		/// </summary>
		private static void ApplyRows(XmlElement rowsNode, Hashtable parameters)
		{
			string tableName = rowsNode.GetAttribute("DataTableName");
			DataSet ds = parameters[rowsNode.GetAttribute("DataSetName")] as DataSet;
			DataTable table = (ds != null && ds.Tables.Contains(tableName)) ? ds.Tables[tableName] : (DataTable) parameters[tableName];

			bool insert = rowsNode.Name == "InsertRows";
			if (insert)
				RemovePlaceholderRows(table);

			int index = 0;
			foreach (XmlNode rowNode in rowsNode.SelectNodes(insert ? "InsertRow" : "UpdateRow"))
			{
				if (insert || index >= table.Rows.Count)
					table.Rows.Add(table.NewRow());
				DataRow row = insert ? table.Rows[table.Rows.Count - 1] : table.Rows[index];
				index++;

				foreach (XmlNode field in rowNode.ChildNodes)
				{
					if (field is XmlElement && table.Columns.Contains(field.Name))
					{
						row[field.Name] = field.InnerText.Length == 0 ? DBNull.Value
							: Convert.ChangeType(field.InnerText, table.Columns[field.Name].DataType, CultureInfo.InvariantCulture);
					}
				}
			}
		}

		/// <summary>
		/// Removes the unchanged rows that hold only nulls.
		/// </summary>
		private static void RemovePlaceholderRows(DataTable table)
		{
			for (int i = table.Rows.Count - 1; i >= 0; i--)
			{
				DataRow row = table.Rows[i];
				if (row.RowState == DataRowState.Unchanged
					&& Array.TrueForAll(row.ItemArray, delegate(object value) { return value == DBNull.Value; }))
				{
					table.Rows.Remove(row);
				}
			}
		}

		/// <summary>
		/// Applies each UpdateRows and InsertRows child of the node (of its root, for a document):
		/// gets the data, applies the rows and, unless on trial, saves the data. Returns the
		/// applied elements' attributes as NodesProcessed XML.
		/// </summary>
		private string XmlDataUpdates(XmlNode updatesNode, bool trialRun)
		{
			XmlNode parent = (updatesNode is XmlDocument) ? ((XmlDocument) updatesNode).DocumentElement : updatesNode;
			XmlDocument processed = new XmlDocument();
			processed.LoadXml("<NodesProcessed/>");

			foreach (XmlNode child in parent.ChildNodes)
			{
				if (child.Name != "UpdateRows" && child.Name != "InsertRows")
					continue;

				XmlElement rowsNode = (XmlElement) child;
				string dataSetName = rowsNode.SelectSingleNode("GetCommand/ReturnParams/ReturnParam/@Name").Value;
				Hashtable data = Run(CommandOf(rowsNode["GetCommand"]), new Hashtable(), new string[] {dataSetName});
				ApplyRows(rowsNode, data);
				if (!trialRun)
					Run(CommandOf(rowsNode["UpdateCommand"]), data, new string[0]);

				XmlElement nodeProcessed = processed.CreateElement("NodeProcessed");
				foreach (XmlAttribute attribute in rowsNode.Attributes)
				{
					nodeProcessed.SetAttribute(attribute.Name, attribute.Value);
				}
				processed.DocumentElement.AppendChild(nodeProcessed);
			}
			return processed.OuterXml;
		}

		private static string CommandOf(XmlElement commandNode)
		{
			return string.Format("{0}:{1}", commandNode.GetAttribute("Service"), commandNode.GetAttribute("Command"));
		}

		/// <summary>
		/// The data service's tables, empty.
		/// </summary>
		private static DataSet EmptyDataSet(XmlElement service)
		{
			DataSet ds = new DataSet(service.GetAttribute("Name"));
			MetaDataLoader loader = new MetaDataLoader();
			foreach (XmlElement table in service.SelectNodes("Table"))
			{
				ds.Tables.Add(((MetaDataTable) loader.GetMetaData(table.GetAttribute("Name"), MetaDataLoader.ConnectionType.Accounting)).CreateTable());
			}
			return ds;
		}

		#endregion
	}
}
