using System.Data;
using System.IO;
using System.Xml;
using NUnit.Framework;
using Sage.Data.CRE;

namespace Sage.Business.CRE.SetupCentral.Tests
{
	/// <summary>
	/// File creation, trial run and default-settings record, on the shipped GLM and JCM
	/// specifications, the default industry and a custom GLM configuration.
	/// </summary>
	[TestFixture]
	public class Test_DataFileCreation : DataFolderFixture
	{
		[SetUp]
		public void SetUp()
		{
			// The custom suspense account, as CustomFileConfigUpdaterAgent writes it.
			XmlDocument custom = new XmlDocument();
			custom.LoadXml("<FileConfiguration Abbreviation=\"GLM\"><UpdateRows DataSetName=\"GLMData\" DataTableName=\"GLM_SETUP\" id=\"Suspense\">"
				+ "<GetCommand Service=\"GLMDataService\" Command=\"GetData\"><ReturnParams><ReturnParam Name=\"GLMData\" /></ReturnParams></GetCommand>"
				+ "<UpdateCommand Service=\"GLMDataService\" Command=\"SaveData\"><InputParams><InputParam Name=\"GLMData\" /></InputParams></UpdateCommand>"
				+ "<UpdateRow><GSSUSPENSE>9000</GSSUSPENSE></UpdateRow></UpdateRows></FileConfiguration>");
			FileConfiguration.StoreCustomConfiguration("GLM", custom);
		}

		[Test]
		public void Test_CreateFile()
		{
			new FileCreationService(CurrentConnectionInfo.GetAccountingInfo()).CreateFile("JCM");

			// GLM is created first, as JCM depends on it; JCM's post-create command creates JCH.
			Assert.IsTrue(File.Exists(DataFile("JCM.DAT")) && File.Exists(DataFile("JCH.DAT")));
			DataRow setup = GlmSetup();
			// Static < industry < custom; the required setting is applied too.
			Assert.AreEqual(1, setup["GSFYSTART"]);
			Assert.AreEqual("3950", setup["GSRETEARN"]);
			Assert.AreEqual("9000", setup["GSSUSPENSE"]);
			Assert.AreEqual(12, setup["GSPERIODS"]);

			// Once applied to this data folder, a required setting does not run again.
			setup["GSPERIODS"] = 6;
			setup.Table.DataSet.WriteXml(DataFile("GLM.DAT"), XmlWriteMode.WriteSchema);
			new FileCreationService(CurrentConnectionInfo.GetAccountingInfo()).CreateFile("GLM");
			Assert.AreEqual(6, GlmSetup()["GSPERIODS"]);
		}

		[Test]
		public void Test_CreateAllFilesWithBadSpecification()
		{
			string badSpec = Path.Combine(ConfigurationService.SetupCentralFilesFolder, "BAD.xml");
			File.WriteAllText(badSpec, "<FileConfiguration Abbreviation=\"BAD\" Service=\"GLMDataService\" />");
			try
			{
				Assert.IsFalse(new FileCreationService(CurrentConnectionInfo.GetAccountingInfo()).CreateAllFiles());
			}
			finally
			{
				File.Delete(badSpec);
			}
			Assert.IsTrue(File.Exists(DataFile("GLM.DAT")) && File.Exists(DataFile("JCM.DAT")));
		}

		[Test]
		public void Test_TrialRun()
		{
			TrialRunInfo trialRun = new FileCreationService(CurrentConnectionInfo.GetAccountingInfo()).TrialRun("GLM");

			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<TrialRun>" + trialRun + "</TrialRun>");
			string nodes = "";
			foreach (XmlNode node in doc.SelectNodes("/TrialRun/*/NodesProcessed/NodeProcessed"))
			{
				nodes += node.ParentNode.ParentNode.Name + ":" + node.Attributes["id"].Value + " ";
			}
			Assert.AreEqual("StaticOverrides:Setup IndustryOverrides:Industry IndustryOverrides:IndustrySuspense CustomOverrides:Suspense ", nodes);
			Assert.IsFalse(File.Exists(DataFile("GLM.DAT")));
		}

		[Test]
		public void Test_DefaultSettingsDocument()
		{
			new FileCreationService(CurrentConnectionInfo.GetAccountingInfo()).CreateFile("GLM");

			XmlDocument doc = new XmlDocument();
			doc.Load(new DefaultOverridesXmlCreator().GetAbbreviationSpecificXmlFile("Company"));
			string names = "";
			foreach (XmlNode name in doc.SelectNodes("/Company/DefaultSetting/NAME"))
			{
				names += name.InnerText + "; ";
			}
			// In Seq order, whatever order they were applied in, with the custom token replaced.
			Assert.AreEqual("Fiscal year start; Periods; Suspense account; ", names);
			Assert.AreEqual("Unbalanced entries post to the suspense account.", doc.SelectSingleNode("//DefaultSetting[@ID='AccountSuspense']/DESC").InnerText);
			Assert.AreEqual("about:blank", new DefaultOverridesXmlCreator().GetAbbreviationSpecificXmlFile("Accounts"));
		}

		private DataRow GlmSetup()
		{
			DataSet ds = new DataSet();
			ds.ReadXml(DataFile("GLM.DAT"), XmlReadMode.ReadSchema);
			return ds.Tables["GLM_SETUP"].Rows[0];
		}

		private string DataFile(string fileName)
		{
			return Path.Combine(TempDSN, fileName);
		}
	}
}
