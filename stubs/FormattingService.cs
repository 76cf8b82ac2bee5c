// Stand-in for the platform's formatting service: the format sections of a field code, kept as an
// XML file in the connection's data folder, and the cutting of a value into those sections.
using System.Data;
using System.IO;

using Sage.Data.CRE;
using Sage.Data.MetaData;

namespace Sage.Business.CRE.FormattingService
{
	public class FormattingService
	{
		private AccountingConnectionInfo _connection;

		public FormattingService(AccountingConnectionInfo connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// The saved sections of the field code, or one all-null row when none were saved.
		/// </summary>
		public DataTable GetSectionsForFieldCode(int fieldCode)
		{
			DataTable sections = new DataTable("FieldCode" + fieldCode);
			if (File.Exists(SectionsFile(sections.TableName)))
			{
				sections.ReadXml(SectionsFile(sections.TableName));
			}
			else
			{
				sections.Columns.Add("SectionCode", typeof(int));
				sections.Columns.Add("Description", typeof(string));
				sections.Columns.Add("Length", typeof(int));
				sections.Columns.Add("Separator", typeof(string));
				sections.Rows.Add(sections.NewRow());
			}
			sections.AcceptChanges();
			return sections;
		}

		/// <summary>
		/// Saves the current rows of a table from GetSectionsForFieldCode under its field code.
		/// </summary>
		public void SaveSections(DataTable sections)
		{
			new DataView(sections).ToTable().WriteXml(SectionsFile(sections.TableName), XmlWriteMode.WriteSchema);
		}

		/// <summary>
		/// Cuts the value by the sections of the column's field code and returns the one with the
		/// section code; "" when the value has no such section.
		/// </summary>
		public string GetSection(string tableName, string columnName, int sectionCode, string value)
		{
			DataField field = (DataField) new MetaDataLoader().GetMetaData(tableName, MetaDataLoader.ConnectionType.Accounting)[columnName];
			int position = 0;
			foreach (DataRow section in GetSectionsForFieldCode(field.FieldCode).Rows)
			{
				int length = section.IsNull("Length") ? 0 : (int) section["Length"];
				if (position + length > value.Length)
					break;
				if (section["SectionCode"].Equals(sectionCode))
					return value.Substring(position, length);
				position += length + section["Separator"].ToString().Length;
			}
			return "";
		}

		private string SectionsFile(string tableName)
		{
			return Path.Combine(_connection.DataFolder, tableName + ".xml");
		}
	}
}
