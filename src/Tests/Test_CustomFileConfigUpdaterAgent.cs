using System;
using System.Data;
using System.IO;
using System.Xml;
using NUnit.Framework;
using Sage.Configuration;
using Sage.Data.CRE;
using Sage.AOF;

namespace Sage.Business.CRE.SetupCentral.Tests
{
	/// <summary>
	/// Unit tests for the CustomFileConfigUpdaterAgent class.
	/// </summary>
	[TestFixture]
	public class Test_CustomFileConfigUpdaterAgent
	{
		/// <summary>
		/// Each test starts from an existing, empty data source folder and points the current
		/// accounting connection at it, so config files written by one test never leak into
		/// another.
		/// </summary>
		[SetUp]
		public void SetUp()
		{
			if (!Directory.Exists(TempDSN))
			{
				Directory.CreateDirectory(TempDSN);
			}

			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo(TempDSN));
		}

		[TearDown]
		public void TearDown()
		{
			// Recursive delete removes the config subfolder and every file the agent wrote, so the
			// next test sees no file for "QQQ" again.
			if (Directory.Exists(TempDSN))
			{
				Directory.Delete(TempDSN, true);
			}
		}

		/// <summary>
		/// Activate is called once with nothing set, then once per required property with only that
		/// property blanked, so each failure can be traced to a single missing value.
		/// </summary>
		[Test]
		public void Test_PropertyValidation()
		{
			CustomFileConfigUpdaterAgent agent = new CustomFileConfigUpdaterAgent();
			WorkingSet workingSet = new WorkingSet();

			/* Activate with nothing set */
			try
			{
				agent.Activate(workingSet);
				Assert.Fail("Activate should fail with invalid properties");
			}
				// Rethrow Assert Exceptions
			catch (AssertionException assertEx)
			{
				// Assert.Fail throws AssertionException; rethrowing it keeps the bare catch below
				// from swallowing the "should fail" report.
				throw assertEx;
			}
			catch
			{ }

			/* Set some properties */
			agent.DataSetName = "myDataSet";
			agent.DataTableName = "myDataTable";
			agent.DomainServiceName = "ADomainService";
			agent.GetCommand = "ABogusGetCommand";
			agent.UpdateCommand = "ABogusUpdateCommand";
			agent.FileAbbreviation = "QQQ";
			agent.UpdateID = "unique";
			agent.DomainServiceDataSetName = "SomeDataSet";
			agent.DomainServiceDataTableName = "SomeDataTable";
			// Every required property is now filled except DataSetName, so the failure here can
			// come only from the blank data set name.
			agent.DataSetName = "";

			/* Activate w/o dataset name */
			try
			{
				agent.Activate(workingSet);
				Assert.Fail("Activate should fail with invalid properties");
			}
				// Rethrow Assert Exceptions
			catch (AssertionException assertEx)
			{
				throw assertEx;
			}
			catch
			{ }

			/* Reset DataSetName and blank DataTableName */
			agent.DataSetName = "myDataSet";
			agent.DataTableName = "";

			/* Activate w/o datatable name */
			try
			{
				agent.Activate(workingSet);
				Assert.Fail("Activate should fail with invalid properties");
			}
				// Rethrow Assert Exceptions
			catch (AssertionException assertEx)
			{
				throw assertEx;
			}
			catch
			{ }

			/*reset the data table name and remove domain service name*/
			agent.DataTableName = "myDataTable";
			// Each step restores the property blanked before it, so exactly one required value is
			// empty per Activate call.
			agent.DomainServiceName = "";

			/* Activate w/o Domain Service Name */
			try
			{
				agent.Activate(workingSet);
				Assert.Fail("Activate should fail with invalid properties");
			}
				// Rethrow Assert Exceptions
			catch (AssertionException assertEx)
			{
				throw assertEx;
			}
			catch
			{ }

			/*reset the domainservice name and remove get command*/
			agent.DomainServiceName = "ADomainService";
			agent.GetCommand = "";

			/* Activate w/o Get Command */
			try
			{
				agent.Activate(workingSet);
				Assert.Fail("Activate should fail with invalid properties");
			}
				// Rethrow Assert Exceptions
			catch (AssertionException assertEx)
			{
				throw assertEx;
			}
			catch
			{ }

			/*reset the get command and remove update command*/
			agent.GetCommand = "ACommand";
			agent.UpdateCommand = "";

			/* Activate w/o Update Command */
			try
			{
				agent.Activate(workingSet);
				Assert.Fail("Activate should fail with invalid properties");
			}
				// Rethrow Assert Exceptions
			catch (AssertionException assertEx)
			{
				throw assertEx;
			}
			catch
			{ }

			/*reset the update command and remove file abbreviation*/
			agent.UpdateCommand = "SomeValue";
			agent.FileAbbreviation = "";

			/* Activate w/o file abbreviation */
			try
			{
				agent.Activate(workingSet);
				Assert.Fail("Activate should fail with invalid properties");
			}
				// Rethrow Assert Exceptions
			catch (AssertionException assertEx)
			{
				throw assertEx;
			}
			catch
			{ }

			/*reset the file abbreviation and invalid updateid*/
			agent.FileAbbreviation = "QQQ";
			// The domain-service data set and table names are never blanked, so this test does not
			// check whether they are required.
			agent.UpdateID = "";

			/* Activate w/o update id */
			try
			{
				agent.Activate(workingSet);
				Assert.Fail("Activate should fail with invalid properties");
			}
				// Rethrow Assert Exceptions
			catch (AssertionException assertEx)
			{
				throw assertEx;
			}
			catch
			{ }
		}

		/// <summary>
		/// Writing to a file that does not exist yet must create it, with one UpdateRows node keyed
		/// by UpdateID.
		/// </summary>
		[Test]
		public void Test_CreateNewCustomConfiguration()
		{
			CustomFileConfigUpdaterAgent agent = new CustomFileConfigUpdaterAgent();
			WorkingSet workingSet = new WorkingSet();

			/* Set some properties */
			agent.DataSetName = "myDataSet";
			agent.DataTableName = "myDataTable";
			agent.DomainServiceName = "ADomainService";
			agent.GetCommand = "ABogusGetCommand";
			agent.UpdateCommand = "ABogusUpdateCommand";
			agent.FileAbbreviation = "QQQ";
			agent.UpdateID = "unique";
			agent.DomainServiceDataSetName = "SomeDataSet";
			agent.DomainServiceDataTableName = "SomeDataTable";

			/* create a dataset/datatable/row entry */
			DataSet ds = GetDataSet(agent.DataSetName, agent.DataTableName);
			DataTable table = ds.Tables[0];
			// NewRow leaves every column null; the check only looks at element names, so one
			// all-null row still yields three child elements.
			table.Rows.Add(table.NewRow());

			string strPath = GetConfigFilePath(agent.FileAbbreviation);

			/* Make sure the configuration file doesn't exist */
			Assert.IsFalse(File.Exists(strPath));

			/* save the dataset in the workingset */
			workingSet.AddValue(agent.DataSetName, ds);

			/* create a new customization using the dataset */
			agent.Activate(workingSet);

			/* Make sure it exists */
			Assert.IsTrue(File.Exists(strPath));

			/* load it and verify the data */
			XmlDocument doc = new XmlDocument();
			doc.Load(strPath);

			/* There should be only one update node */
			XmlNodeList nodes = doc.SelectNodes("//UpdateRows");
			Assert.IsNotNull(nodes);
			Assert.AreEqual(1, nodes.Count);

			/* find the update node by its id */
			XmlNode updateRowsNode = doc.SelectSingleNode("//UpdateRows[@id=\"unique\"]");
			Assert.IsNotNull(updateRowsNode);

			/* drill down to the update nodes */
			XmlNodeList updateNodes = updateRowsNode.SelectNodes("./UpdateRow");
			Assert.IsNotNull(updateNodes);
			Assert.AreEqual(1, updateNodes.Count);

			/* grab the update node and compare values */
			XmlNode updateRowNode = updateNodes[0];

			// There is one child element per column, named after that column, so three columns
			// give three children.
			Assert.AreEqual(table.Columns.Count, updateRowNode.ChildNodes.Count);

			foreach (XmlNode node in updateRowNode.ChildNodes)
			{
				Assert.IsTrue(table.Columns.Contains(node.Name));
			}
		}

		/// <summary>
		/// A file that holds only the root element must get an UpdateRows node added directly under
		/// FileConfiguration.
		/// </summary>
		[Test]
		public void Test_UpdateEmptyCustomConfiguration()
		{
			CustomFileConfigUpdaterAgent agent = new CustomFileConfigUpdaterAgent();
			WorkingSet workingSet = new WorkingSet();

			/* Set some properties */
			agent.DataSetName = "myDataSet";
			agent.DataTableName = "myDataTable";
			agent.DomainServiceName = "ADomainService";
			agent.GetCommand = "ABogusGetCommand";
			agent.UpdateCommand = "ABogusUpdateCommand";
			agent.FileAbbreviation = "QQQ";
			agent.UpdateID = "unique";
			agent.DomainServiceDataSetName = "SomeDataSet";
			agent.DomainServiceDataTableName = "SomeDataTable";

			/* create a dataset/datatable/row entry */
			DataSet ds = GetDataSet(agent.DataSetName, agent.DataTableName);
			DataTable table = ds.Tables[0];
			table.Rows.Add(table.NewRow());

			string strPath = GetConfigFilePath(agent.FileAbbreviation);

			// This test writes the file itself, so the config folder must exist before
			// File.CreateText, which does not create folders.
			if(!Directory.Exists(Path.GetDirectoryName(strPath)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(strPath));
			}

			/* Make sure the configuration file doesn't exist */
			Assert.IsFalse(File.Exists(strPath));

			/* create a blank customization file */
			StreamWriter writer = File.CreateText(strPath);
			writer.Write("<FileConfiguration Abbreviation=\"QQQ\" />");
			writer.Flush();
			writer.Close();

			/* make sure it exists */
			Assert.IsTrue(File.Exists(strPath));
			
			/* save the dataset in the workingset */
			workingSet.AddValue(agent.DataSetName, ds);

			/* update the customization using the dataset */
			agent.Activate(workingSet);

			/* read the updated file and make sure it contains the appropriate node */
			/* load it and verify the data */
			XmlDocument doc = new XmlDocument();
			doc.Load(strPath);

			XmlNodeReader reader = new XmlNodeReader(doc);
			reader.MoveToContent();
			Assert.AreEqual(reader.Name, "FileConfiguration");
			
			// A single Read from the root moves to its first child, so UpdateRows must be the
			// first node written under FileConfiguration.
			reader.Read();
			Assert.AreEqual(reader.Name, "UpdateRows");
			Assert.AreEqual(reader["id"], agent.UpdateID);
		}

		/// <summary>
		/// A second Activate with a different UpdateID must add a second UpdateRows node and keep
		/// the first.
		/// </summary>
		[Test]
		public void Test_AddAdditionalUpdate()
		{
			CustomFileConfigUpdaterAgent agent = new CustomFileConfigUpdaterAgent();
			WorkingSet workingSet = new WorkingSet();

			/* Set some properties */
			agent.DataSetName = "myDataSet";
			agent.DataTableName = "myDataTable";
			agent.DomainServiceName = "ADomainService";
			agent.GetCommand = "ABogusGetCommand";
			agent.UpdateCommand = "ABogusUpdateCommand";
			agent.FileAbbreviation = "QQQ";
			agent.UpdateID = "unique";
			agent.DomainServiceDataSetName = "SomeDataSet";
			agent.DomainServiceDataTableName = "SomeDataTable";

			/* create a dataset/datatable/row entry */
			DataSet ds = GetDataSet(agent.DataSetName, agent.DataTableName);
			DataTable table = ds.Tables[0];
			table.Rows.Add(table.NewRow());

			string strPath = GetConfigFilePath(agent.FileAbbreviation);

			if (!Directory.Exists(Path.GetDirectoryName(strPath)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(strPath));
			}

			/* Make sure the configuration file doesn't exist */
			Assert.IsFalse(File.Exists(strPath));

			/* save the dataset in the workingset */
			workingSet.AddValue(agent.DataSetName, ds);

			/* create a new updates in the customization using the dataset */
			agent.Activate(workingSet);

			/* create more additional update */
			agent.UpdateID = "second";

			/* create a new update node */
			agent.Activate(workingSet);

			/* open up the file and make sure there are two unique UpdateRows nodes */
			XmlDocument doc = new XmlDocument();
			doc.Load(strPath);

			XmlNodeList nodes = doc.SelectNodes("//UpdateRows");
			Assert.AreEqual(nodes.Count, 2);
			Assert.IsNotNull(doc.SelectSingleNode("//UpdateRows[@id=\"unique\"]"));
			Assert.IsNotNull(doc.SelectSingleNode("//UpdateRows[@id=\"second\"]"));
		}

		/// <summary>
		/// A second Activate with the same UpdateID must replace the existing node's rows and not
		/// add a node next to it.
		/// </summary>
		[Test]
		public void Test_UpdateExistingNode()
		{
			CustomFileConfigUpdaterAgent agent = new CustomFileConfigUpdaterAgent();
			WorkingSet workingSet = new WorkingSet();

			/* Set some properties */
			agent.DataSetName = "myDataSet";
			agent.DataTableName = "myDataTable";
			agent.DomainServiceName = "ADomainService";
			agent.GetCommand = "ABogusGetCommand";
			agent.UpdateCommand = "ABogusUpdateCommand";
			agent.FileAbbreviation = "QQQ";
			agent.UpdateID = "unique";
			agent.DomainServiceDataSetName = "SomeDataSet";
			agent.DomainServiceDataTableName = "SomeDataTable";

			/* create a dataset/datatable/row entry */
			DataSet ds = GetDataSet(agent.DataSetName, agent.DataTableName);
			DataTable table = ds.Tables[0];
			table.Rows.Add(table.NewRow());

			string strPath = GetConfigFilePath(agent.FileAbbreviation);

			/* Make sure the configuration file doesn't exist */
			Assert.IsFalse(File.Exists(strPath));

			/* save the dataset in the workingset */
			workingSet.AddValue(agent.DataSetName, ds);

			/* create a new customization using the dataset */
			agent.Activate(workingSet);

			/* Make sure it exists */
			Assert.IsTrue(File.Exists(strPath));

			/* now modify the row contents and update the node */
			table.Rows[0]["A"] = "Test A";
			table.Rows[0]["B"] = "Test B";
			table.Rows[0]["ABC"] = "Test ABC";

			agent.Activate(workingSet);

			/* load it up and check the data */
			XmlDocument doc = new XmlDocument();
			doc.Load(strPath);

			/* There should be only one update node */
			XmlNodeList nodes = doc.SelectNodes("//UpdateRows");
			Assert.AreEqual(1, nodes.Count);

			/* find the update node by its id */
			XmlNode updateRowsNode = doc.SelectSingleNode("//UpdateRows[@id=\"unique\"]");
			Assert.IsNotNull(updateRowsNode);

			/* drill down to the update nodes */
			XmlNodeList updateNodes = updateRowsNode.SelectNodes("./UpdateRow");
			Assert.AreEqual(1, updateNodes.Count);

			/* grab the update node and compare values */
			XmlNode updateRowNode = updateNodes[0];

			foreach (XmlNode node in updateRowNode.ChildNodes)
			{
				// Each element's text must equal the new cell value, e.g. element A holds "Test A"
				// after the second Activate.
				Assert.AreEqual(table.Rows[0][node.Name], node.InnerText);
			}
		}

		/// <summary>
		/// With CT_INSERT the agent must write InsertRows and InsertRow elements, one per table
		/// row, and no UpdateRows.
		/// </summary>
		[Test]
		public void Test_InsertMode()
		{
			CustomFileConfigUpdaterAgent agent = new CustomFileConfigUpdaterAgent();
			WorkingSet workingSet = new WorkingSet();

			/* Set some properties */
			agent.DataSetName = "myDataSet";
			agent.DataTableName = "myDataTable";
			agent.DomainServiceName = "ADomainService";
			agent.GetCommand = "ABogusGetCommand";
			agent.UpdateCommand = "ABogusUpdateCommand";
			agent.FileAbbreviation = "QQQ";
			agent.UpdateID = "unique";
			agent.DomainServiceDataSetName = "SomeDataSet";
			agent.DomainServiceDataTableName = "SomeDataTable";
			agent.ConfigType = CustomFileConfigType.CT_INSERT;

			string strPath = GetConfigFilePath(agent.FileAbbreviation);

			Assert.IsFalse(File.Exists(strPath));

			/* create a dataset/datatable/row entries */
			DataSet ds = GetDataSet(agent.DataSetName, agent.DataTableName);
			DataTable table = ds.Tables[0];
			table.Rows.Add(table.NewRow());
			table.Rows.Add(table.NewRow());

			table.Rows[0]["A"] = "Test A";
			table.Rows[0]["B"] = "Test B";
			table.Rows[0]["ABC"] = "Test ABC";

			table.Rows[1]["A"] = "Test A1";
			table.Rows[1]["B"] = "Test B1";
			table.Rows[1]["ABC"] = "Test ABC1";

			/* save the dataset in the workingset */
			workingSet.AddValue(agent.DataSetName, ds);

			/* create a new customization using the dataset */
			agent.Activate(workingSet);

			/* Make sure it exists */
			Assert.IsTrue(File.Exists(strPath));

			/* load it and verify the data */
			XmlDocument doc = new XmlDocument();
			doc.Load(strPath);

			/* There should be no update nodes */
			XmlNodeList nodes = doc.SelectNodes("//UpdateRows");
			Assert.AreEqual(0, nodes.Count);

			/* There should be only one insert node */
			nodes = doc.SelectNodes("//InsertRows");
			Assert.AreEqual(1, nodes.Count);

			/* find the insert node by its id */
			XmlNode insertNode = doc.SelectSingleNode("//InsertRows[@id=\"unique\"]");
			Assert.IsNotNull(insertNode);

			/* drill down to the insert row nodes */
			XmlNodeList insertRowNodes = insertNode.SelectNodes("./InsertRow");
			Assert.AreEqual(2, insertRowNodes.Count);

			/* grab the insert row nodes and compare values */
			int x = 0;
			// x counts rows, which assumes InsertRow elements appear in the same order as the
			// table rows.
			foreach (XmlNode insertRow in insertRowNodes)
			{
				foreach (XmlNode insertRowNode in insertRow.ChildNodes)
				{
					Assert.AreEqual(table.Rows[x][insertRowNode.Name], insertRowNode.InnerText);
				}

				x++;
			}
		}

		/// <summary>
		/// Handles creation of a test dataset
		/// </summary>
		/// <returns></returns>
		private DataSet GetDataSet(string dataSetName, string dataTableName)
		{
			// Three string columns A, B and ABC; the tests set and compare cells by these names.
			DataSet dataSet = new DataSet(dataSetName);

			// Add a table with three columns
			DataTable dataTable = new DataTable(dataTableName);
			dataTable.Columns.Add("A");
			dataTable.Columns.Add("B");
			dataTable.Columns.Add("ABC");

			dataSet.Tables.Add(dataTable);

			return dataSet;
		}

		private string TempDSN
		{
			get
			{
				// The folder is both the connection's data source and the root of the config
				// files, so TearDown removes everything the agent wrote.
				return Path.Combine(LibraryManager.SharedConfigLocation, @"Tests\Test_CustomFileConfigLoaderAgent");
			}
		}

		private string GetConfigFilePath(string strAbbreviation)
		{
			// For "QQQ" this gives the TempDSN path plus config\QQQ.xml.
			return Path.Combine(TempDSN, string.Format(@"config\{0}.xml", strAbbreviation));
		}
	}
}
