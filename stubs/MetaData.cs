// Stand-in for the platform's table metadata, read from MetaData.xml beside this assembly: the
// data services, the data file each owns, and the tables and fields of each.
using System;
using System.Data;
using System.IO;
using System.Xml;

namespace Sage.Data.MetaData
{
	public interface IDataField
	{
		Type DataType { get; }
		int ColumnSize { get; }
		int NumItems { get; }
		DataSet ListData { get; }
		object InitialValue { get; }
	}

	public interface IMetaDataTable
	{
		IDataField this[string columnName] { get; }
	}

	public class MetaDataLoader
	{
		public enum ConnectionType
		{
			Accounting
		}

		private static XmlDocument _metaData;

		/// <summary>
		/// The metadata of a table; null for an unknown table.
		/// </summary>
		public IMetaDataTable GetMetaData(string tableName, ConnectionType connectionType)
		{
			XmlElement table = (XmlElement) Document.SelectSingleNode(string.Format("//Table[@Name='{0}']", tableName));
			return table == null ? null : new MetaDataTable(table);
		}

		internal static XmlDocument Document
		{
			get
			{
				if (_metaData == null)
				{
					_metaData = new XmlDocument();
					_metaData.Load(Path.Combine(Path.GetDirectoryName(typeof(MetaDataLoader).Assembly.Location), "MetaData.xml"));
				}
				return _metaData;
			}
		}
	}

	internal class MetaDataTable : IMetaDataTable
	{
		private XmlElement _table;

		internal MetaDataTable(XmlElement table)
		{
			_table = table;
		}

		/// <summary>
		/// The metadata of a column; null for an unknown column.
		/// </summary>
		public IDataField this[string columnName]
		{
			get
			{
				XmlElement field = (XmlElement) _table.SelectSingleNode(string.Format("Field[@Name='{0}']", columnName));
				return field == null ? null : new DataField(field);
			}
		}

		/// <summary>
		/// An empty table with a typed column for each field.
		/// </summary>
		internal DataTable CreateTable()
		{
			DataTable table = new DataTable(_table.GetAttribute("Name"));
			foreach (XmlElement field in _table.SelectNodes("Field"))
			{
				table.Columns.Add(field.GetAttribute("Name"), new DataField(field).DataType);
			}
			return table;
		}
	}

	internal class DataField : IDataField
	{
		private XmlElement _field;

		internal DataField(XmlElement field)
		{
			_field = field;
		}

		public Type DataType
		{
			get { return Type.GetType("System." + _field.GetAttribute("Type")); }
		}

		public int ColumnSize
		{
			get { return ReadInt("Size"); }
		}

		public int NumItems
		{
			get { return _field.SelectNodes("Item").Count; }
		}

		/// <summary>
		/// The field's list of items, as a table with an Id and a Text column.
		/// </summary>
		public DataSet ListData
		{
			get
			{
				DataSet ds = new DataSet();
				DataTable items = ds.Tables.Add("Items");
				items.Columns.Add("Id");
				items.Columns.Add("Text");
				foreach (XmlElement item in _field.SelectNodes("Item"))
				{
					items.Rows.Add(new object[] {item.GetAttribute("Id"), item.GetAttribute("Text")});
				}
				return ds;
			}
		}

		public object InitialValue
		{
			get { return _field.HasAttribute("Initial") ? (object) _field.GetAttribute("Initial") : DBNull.Value; }
		}

		/// <summary>
		/// The code under which the field's format sections are kept; 0 for an unformatted field.
		/// </summary>
		internal int FieldCode
		{
			get { return ReadInt("FieldCode"); }
		}

		private int ReadInt(string attribute)
		{
			return _field.HasAttribute(attribute) ? XmlConvert.ToInt32(_field.GetAttribute(attribute)) : 0;
		}
	}
}
