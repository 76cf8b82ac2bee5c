/*
 * Checks IndustryConfiguration on a new data folder for each test. It covers the shipped
 * industries and a saved selection, and the cleaning of an account list written as a temporary
 * industry file. It also covers applying the template's account format through the formatting
 * service. Finally, it checks how PrefillHeaderBaseAccountsAgent fills empty header fields from
 * proposed base accounts and the GL tables held in a working set.
 */
using System.Collections;
using System.Data;
using System.IO;
using NUnit.Framework;
using Sage.AOF;
using Sage.Business.CRE.FormattingService;
using Sage.CRE.GeneralLedger.Public;
using Sage.Data.CRE;

namespace Sage.Business.CRE.SetupCentral.Tests
{
	/// <summary>
	/// Industry templates, formats and the header prefill, on the shipped industries.
	/// </summary>
	[TestFixture]
	public class Test_IndustryConfiguration : DataFolderFixture
	{
		[TearDown]
		public void TearDown()
		{
			// Runs after every test, not just the one that writes the file, and File.Delete does
			// nothing when the file is missing; this keeps the shipped-industry count at 2
			// whatever order the tests run in.
			File.Delete(TestIndustryFile);
		}

		[Test]
		public void Test_SelectedIndustry()
		{
			DataTable industries = new IndustryConfiguration().Industries;
			Assert.AreEqual(2, industries.Rows.Count);
			Assert.AreEqual("Home builder", industries.DefaultView[0][IndustryConfiguration.IndustryName_Column]);

			// A new instance reads back the selection, so the choice is kept in the data folder
			// rather than in the object; its GLM configuration gives 3800, unlike the 3950
			// Test_DataFileCreation gets with no industry selected.
			new IndustryConfiguration().SelectedIndustry = "HOMEBUILDER";
			IndustryConfiguration industry = new IndustryConfiguration();
			Assert.AreEqual("HOMEBUILDER", industry.SelectedIndustry);
			Assert.AreEqual("3800", industry.GetFileConfiguration("GLM").SelectSingleNode(".//GSRETEARN").InnerText);
		}

		[Test]
		public void Test_AccountListsAreCleaned()
		{
			// Traced against the expected rows: " 1000 " and " Cash " are trimmed, the second 1000
			// is dropped as a duplicate, and the long title is cut to 20 characters. The 7-digit
			// key and the untitled 4000 are dropped, and type enum 9 becomes 1.
			File.WriteAllText(TestIndustryFile, "<Industry Name=\"Test\" Id=\"TEST\"><AccountLists><AccountList Name=\"Test\">"
				+ "<Account Account=\" 1000 \" Title=\" Cash \" AccountType=\"Asset\" AccountTypeEnum=\"1\"/>"
				+ "<Account Account=\"1000\" Title=\"Duplicate\" AccountType=\"Asset\" AccountTypeEnum=\"1\"/>"
				+ "<Account Account=\"2000\" Title=\"A title over twenty characters\" AccountType=\"Liability\" AccountTypeEnum=\"2\"/>"
				+ "<Account Account=\"3000000\" Title=\"Key over its size\" AccountType=\"Equity\" AccountTypeEnum=\"3\"/>"
				+ "<Account Account=\"4000\" AccountType=\"Revenue\" AccountTypeEnum=\"4\"/>"
				+ "<Account Account=\"5000\" Title=\"Unknown type\" AccountType=\"Expense\" AccountTypeEnum=\"9\"/>"
				+ "</AccountList></AccountLists></Industry>");
			IndustryConfiguration industry = new IndustryConfiguration();
			industry.SelectedIndustry = "TEST";

			string rows = "";
			// Sorting by Account makes the result independent of the order of the rows in the
			// file.
			foreach (DataRow row in industry.AccountLists.Tables["Account"].Select("", "Account"))
			{
				rows += string.Format("{0}|{1}|{2}; ", row["Account"], row["Title"], row["AccountTypeEnum"]);
			}
			Assert.AreEqual("1000|Cash|1; 2000|A title over twenty |2; 5000|Unknown type|1; ", rows);
		}

		[Test]
		public void Test_ApplyAccountFormat()
		{
			FormattingService.FormattingService formatting = new FormattingService.FormattingService(CurrentConnectionInfo.GetAccountingInfo());
			new IndustryConfiguration().ApplyAccountFormat(CurrentConnectionInfo.GetAccountingInfo());
			DataTable sections = formatting.GetSectionsForFieldCode(GLServiceConstants.AccountCustomFieldCode);
			Assert.AreEqual(2, sections.Rows.Count);
			Assert.AreEqual("Base account", sections.Rows[0]["Description"]);

			// With the sections saved, applying again updates them to the template.
			sections.Rows[0]["Length"] = 6;
			formatting.SaveSections(sections);
			new IndustryConfiguration().ApplyAccountFormat(CurrentConnectionInfo.GetAccountingInfo());
			sections = formatting.GetSectionsForFieldCode(GLServiceConstants.AccountCustomFieldCode);
			Assert.AreEqual(2, sections.Rows.Count);
			Assert.AreEqual(4, sections.Rows[0]["Length"]);
		}

		[Test]
		public void Test_PrefillHeaderBaseAccounts()
		{
			// Applying the template format first gives the account field its sections, the first
			// four characters long, so a full account such as 1000-01 has the base section 1000.
			new IndustryConfiguration().ApplyAccountFormat(CurrentConnectionInfo.GetAccountingInfo());
			WorkingSet ws = new WorkingSet();
			DataTable proposed = NewTable("Proposed", "FieldEnum", "Account");
			proposed.Rows.Add(new object[] {"1", "1000"});
			proposed.Rows.Add(new object[] {"2", "2000"});
			proposed.Rows.Add(new object[] {"3", "4000"});
			ws.AddValue("Proposed", proposed.DefaultView);
			DataSet gl = new DataSet();
			gl.Tables.Add(NewTable("Accounts", "AACCT"));
			gl.Tables[0].Rows.Add(new object[] {"2100-01"});
			gl.Tables[0].Rows.Add(new object[] {"1000-01"});
			gl.Tables[0].Rows.Add(new object[] {"2000-10"});
			gl.Tables.Add(NewTable("Bases", "BSBASE"));
			gl.Tables[1].Rows.Add(new object[] {"1000"});
			ws.AddValue("GL", gl);

			PrefillHeaderBaseAccountsAgent agent = new PrefillHeaderBaseAccountsAgent();
			// Keys are the FieldEnum values of the proposed rows; values are the header columns to
			// fill.
			agent.DataMapper = new Hashtable();
			agent.DataMapper.Add("1", "Cash");
			agent.DataMapper.Add("2", "Payables");
			agent.DataMapper.Add("3", "Revenue");
			agent.DataViewName = "Proposed";
			agent.DataTableName = "Header";
			agent.GLDataSetName = "GL";
			agent.GLFullAccountsDataTableName = "Accounts";
			agent.GLBaseAccountsDataTableName = "Bases";

			// Only empty fields are filled, with the full account whose base section matches.
			ws.SetValue("Header", NewTable("Header", "Cash", "Payables", "Revenue"));
			((DataTable) ws.GetValue("Header")).Rows.Add(new object[] {null, "", "4999-01"});
			agent.Activate(ws);
			CollectionAssert.AreEqual(new object[] {"1000-01", "2000-10", "4999-01"}, ((DataTable) ws.GetValue("Header")).Rows[0].ItemArray);

			// With base accounts only, a proposed base account that exists is used as it is.
			agent.GLFullAccountsDataTableName = "";
			ws.SetValue("Header", NewTable("Header", "Cash", "Payables", "Revenue"));
			((DataTable) ws.GetValue("Header")).Rows.Add(new object[] {null, "", "4999-01"});
			agent.Activate(ws);
			CollectionAssert.AreEqual(new object[] {"1000", "", "4999-01"}, ((DataTable) ws.GetValue("Header")).Rows[0].ItemArray);
		}

		/// <summary>
		/// Columns are added without a type, so they hold strings.
		/// </summary>
		private static DataTable NewTable(string name, params string[] columns)
		{
			DataTable table = new DataTable(name);
			foreach (string column in columns)
			{
				table.Columns.Add(column);
			}
			return table;
		}

		/// <summary>
		/// Placed in the industry reference folder so that IndustryConfiguration picks it up as one
		/// of its industries.
		/// </summary>
		private string TestIndustryFile
		{
			get
			{
				return Path.Combine(IndustryConfiguration.ReferenceFilesBasePath, "TestIndustry.xml");
			}
		}
	}
}
