/*
 * Tests for CustomFileConfigLoaderAgent: each test configures an agent, optionally writes a custom
 * XML config file under a scratch data folder, calls Activate on a WorkingSet and inspects the
 * DataSet the agent leaves there. SetUp points the current accounting connection at the scratch
 * folder and TearDown deletes it, so every test starts with no config file on disk. The tests
 * cover required-property validation, a missing config file, an unknown column, an update block
 * whose id matches or does not match UpdateID, and insert-type configs.
 */
using System;
using System.Data;
using System.IO;

using Sage.AOF;
using Sage.Data.CRE;

using NUnit.Framework;

namespace Sage.Business.CRE.SetupCentral.Tests
{
    [TestFixture]
    public class Test_CustomFileConfigLoaderAgent
    {
        [SetUp]
        public void SetUp()
        {
            // The scratch folder doubles as the accounting data location, so it has to exist
            // before the connection info is built from it.
            if(!Directory.Exists(TempDSN))
            {
				Directory.CreateDirectory(TempDSN);
            }
			// Registering this connection is what makes the agent read its custom config from the
			// scratch folder rather than from a real data folder.
			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo(TempDSN));
        }

        /// <summary>
        /// The recursive delete removes the config subfolder and any QQQ.xml a test wrote; the
        /// loader tests rely on this when they assert that the file is absent before they start.
        /// </summary>
        [TearDown]
        public void TearDown()
        {
            //Clean up for the next test.
            if (Directory.Exists(TempDSN))
            {
                //Sub directories were added. Therefore, get rid of them all.
                Directory.Delete(TempDSN, true);
            }
        }

        /// <summary>
        /// Sets required properties in stages and expects Activate to throw after each stage until
        /// all are valid, then blanks one property at a time and expects a throw again.
        /// </summary>
        [Test]
        public void Test_PropertyValidation()
        {
            //Set up everything but the columns - that leaves us needing columns in there first.
            CustomFileConfigLoaderAgent agent = new CustomFileConfigLoaderAgent();
            // A bare WorkingSet is enough here because each Activate call is expected to fail
            // before it touches any data.
            WorkingSet ws = new WorkingSet();

            //First pass, nothing is set.
            try
            {
                // With no properties set, the agent is expected to reject the call.
                agent.Activate(ws);
                // The AssertionException from Assert.Fail is caught and rethrown by the first
                // catch; without that catch, the general catch below would swallow it and the test
                // would pass even if Activate succeeded.
                Assert.Fail("Activate should fail with invalid properties");
            }
            catch(NUnit.Framework.AssertionException e)
            {
                //let assertion exceptions slide up, since those indicate a failure
                throw e;
            }
            catch(Exception)
            {
                //This is valid - Activate should throw an exception because of invalid parameters.
            }

            // Every scalar property now holds a value, but Columns is still empty, so the second
            // Activate is still expected to throw.
            agent.DataSetName = "myDataSet";
            agent.DataTableName = "myDataTable";
            agent.SourceTableName = "JCM_MASTER_JOB";
            agent.FileAbbreviation = "QQQ";
            agent.UpdateID = "unique";
            agent.DomainServiceDataSetName = "blah";
            agent.DomainServiceDataTableName = "blahblahblah";
            
            //Second pass, columns not there.
            try
            {
                agent.Activate(ws);
                Assert.Fail("Activate should fail with invalid properties");
            }
            catch(NUnit.Framework.AssertionException e)
            {
                //let assertion exceptions slide up, since those indicate a failure
                throw e;
            }
            catch(Exception)
            {
                //This is valid - Activate should throw an exception because of invalid parameters.
            }

            // With columns added, all properties are valid. From here each block blanks one
            // property, expects a throw, and then restores it before blanking the next.
            agent.Columns.AddRange(new string[3] {"JOB", "JDESC", "JBLEVEL"});
            
            // An empty string, not only null, counts as invalid for DataSetName.
            agent.DataSetName = "";
            try
            {
                agent.Activate(ws);
                Assert.Fail("Activate should fail with invalid properties");
            }
            catch(NUnit.Framework.AssertionException e)
            {
                //let assertion exceptions slide up, since those indicate a failure
                throw e;
            }
            catch(Exception)
            {
                //This is valid - Activate should throw an exception because of invalid parameters.
            }

            agent.DataSetName = "myDataSet";
            // Blanking DataTableName alone must be enough to make Activate fail.
            agent.DataTableName = "";
            try
            {
                agent.Activate(ws);
                Assert.Fail("Activate should fail with invalid properties");
            }
            catch(NUnit.Framework.AssertionException e)
            {
                //let assertion exceptions slide up, since those indicate a failure
                throw e;
            }
            catch(Exception)
            {
                //This is valid - Activate should throw an exception because of invalid parameters.
            }

            agent.DataTableName = "myDataTable";
            // Blanking FileAbbreviation alone must be enough to make Activate fail.
            agent.FileAbbreviation = "";
            try
            {
                agent.Activate(ws);
                Assert.Fail("Activate should fail with invalid properties");
            }
            catch(NUnit.Framework.AssertionException e)
            {
                //let assertion exceptions slide up, since those indicate a failure
                throw e;
            }
            catch(Exception)
            {
                //This is valid - Activate should throw an exception because of invalid parameters.
            }

            agent.FileAbbreviation = "QQQ";
            // Blanking UpdateID alone must be enough to make Activate fail.
            agent.UpdateID = "";
            try
            {
                agent.Activate(ws);
                Assert.Fail("Activate should fail with invalid properties");
            }
            catch(NUnit.Framework.AssertionException e)
            {
                //let assertion exceptions slide up, since those indicate a failure
                throw e;
            }
            catch(Exception)
            {
                //This is valid - Activate should throw an exception because of invalid parameters.
            }

			agent.UpdateID = "unique";
			// Blanking SourceTableName alone must be enough to make Activate fail.
			agent.SourceTableName = "";
            try
            {
                agent.Activate(ws);
                Assert.Fail("Activate should fail with invalid properties");
            }
            catch(NUnit.Framework.AssertionException e)
            {
                //let assertion exceptions slide up, since those indicate a failure
                throw e;
            }
            catch(Exception)
            {
                //This is valid - Activate should throw an exception because of invalid parameters.
            }
        }

        /// <summary>
        /// Without a custom config file, the agent is expected to still produce its table: one row
        /// holding exactly the three requested columns, in the Unchanged state, because no values
        /// were applied.
        /// </summary>
        [Test]
        public void Test_LoadNoCurrentConfig()
        {
            //Set up the agent
            CustomFileConfigLoaderAgent agent = new CustomFileConfigLoaderAgent();
            WorkingSet ws = NewWorkingSet();

            agent.DataSetName = "myDataSet";
            agent.DataTableName = "myDataTable";
            agent.FileAbbreviation = "QQQ";
            agent.UpdateID = "unique";
			agent.SourceTableName = "JCM_MASTER_JOB";
            agent.Columns.AddRange(new string[3] {"JOB", "JDESC", "JBLEVEL"});
            agent.DomainServiceDataSetName = "blah";
            agent.DomainServiceDataTableName = "blahblahblah";

            // For abbreviation QQQ this resolves to config\QQQ.xml under the scratch folder.
            string strConfigPath = GetConfigFilePath(agent.FileAbbreviation);

            // TearDown has removed the folder, so no file should exist yet; this keeps the test
            // meaningful.
            Assert.IsFalse(File.Exists(strConfigPath));

            agent.Activate(ws);

            //check out the custom config working set data
            Assert.IsTrue(ws.Contains(agent.DataSetName));
            DataSet ds = (DataSet) ws.GetValue(agent.DataSetName);
            Assert.IsTrue(ds.Tables.Contains(agent.DataTableName));
            DataTable dt = ds.Tables[agent.DataTableName];

            Assert.AreEqual(1, dt.Rows.Count);
            Assert.AreEqual(3, dt.Columns.Count);
            Assert.IsTrue(dt.Columns.Contains("JOB"));
            Assert.IsTrue(dt.Columns.Contains("JDESC"));
            Assert.IsTrue(dt.Columns.Contains("JBLEVEL"));

            // Unchanged shows that the row was created with its changes accepted and that nothing
            // was written into it afterward.
            Assert.AreEqual(DataRowState.Unchanged, dt.Rows[0].RowState);
        }

        /// <summary>
        /// A column name that the source table does not have (BOGUS) is expected to be tolerated.
        /// The test has no assertions and passes as long as Activate does not throw.
        /// </summary>
        [Test]
        public void Test_LoadBadColumn()
        {
            //Set up the agent
            CustomFileConfigLoaderAgent agent = new CustomFileConfigLoaderAgent();
            WorkingSet ws = NewWorkingSet();

            agent.DataSetName = "myDataSet";
            agent.DataTableName = "myDataTable";
            agent.FileAbbreviation = "QQQ";
            agent.UpdateID = "unique";
			agent.SourceTableName = "JCM_MASTER_JOB";
            agent.Columns.AddRange(new string[4] {"JOB", "JDESC", "JBLEVEL", "BOGUS"});
            agent.DomainServiceDataSetName = "blah";
            agent.DomainServiceDataTableName = "blahblahblah";

            string strConfigPath = GetConfigFilePath(agent.FileAbbreviation);

            Assert.IsFalse(File.Exists(strConfigPath));

            agent.Activate(ws);
        }
        
        /// <summary>
        /// Writes a config file whose UpdateRows id matches UpdateID ("unique") and expects its
        /// single UpdateRow to be applied to the row with typed values.
        /// </summary>
        [Test]
        public void Test_LoadValidConfig()
        {
            //Set up the agent
            CustomFileConfigLoaderAgent agent = new CustomFileConfigLoaderAgent();
            WorkingSet ws = NewWorkingSet();

            agent.DataSetName = "myDataSet";
            agent.DataTableName = "myDataTable";
            agent.FileAbbreviation = "QQQ";
            agent.UpdateID = "unique";
			agent.SourceTableName = "JCM_MASTER_JOB";
            agent.Columns.AddRange(new string[4] {"JOB", "JDESC", "JBLEVEL", "JESTSD"});
            agent.DomainServiceDataSetName = "blah";
            agent.DomainServiceDataTableName = "blahblahblah";

			//Create a config file
			string strConfigPath = GetConfigFilePath(agent.FileAbbreviation);
            Assert.IsFalse(File.Exists(strConfigPath));
            // The config subfolder is not created by SetUp, so it is created before the file is
            // written.
            if (!Directory.Exists(Path.GetDirectoryName(strConfigPath)))
            {
				Directory.CreateDirectory(Path.GetDirectoryName(strConfigPath));
            }
			StreamWriter writer = File.CreateText(strConfigPath);
            // The UpdateRows DataSetName and DataTableName match the agent's DomainService names
            // ("blah" and "blahblahblah"), and the id matches UpdateID.
            writer.Write("<FileConfiguration Abbreviation=\"QQQ\"><UpdateRows DataSetName=\"blah\" DataTableName=\"blahblahblah\" id=\"unique\"><UpdateRow><JOB>123</JOB><JDESC>My job</JDESC><JBLEVEL>1</JBLEVEL><JESTSD>2005-12-07</JESTSD></UpdateRow></UpdateRows></FileConfiguration>");
            writer.Flush();
            // Closing the writer before Activate ensures that the XML is on disk when the agent
            // reads it.
            writer.Close();
			Assert.IsTrue(File.Exists(strConfigPath));

            agent.Activate(ws);

            //check out the custom config working set data
            Assert.IsTrue(ws.Contains(agent.DataSetName));
            DataSet ds = (DataSet) ws.GetValue(agent.DataSetName);
            Assert.IsTrue(ds.Tables.Contains(agent.DataTableName));
            DataTable dt = ds.Tables[agent.DataTableName];

            Assert.AreEqual(1, dt.Rows.Count);
            Assert.AreEqual(4, dt.Columns.Count);
            Assert.IsTrue(dt.Columns.Contains("JOB"));
            Assert.IsTrue(dt.Columns.Contains("JDESC"));
            Assert.IsTrue(dt.Columns.Contains("JBLEVEL"));
            Assert.IsTrue(dt.Columns.Contains("JESTSD"));

            Assert.AreEqual("123", dt.Rows[0]["JOB"]);
            Assert.AreEqual("My job", dt.Rows[0]["JDESC"]);
            // The text 1 from the file is expected to come back as the number 1 rather than the
            // string "1", and 2005-12-07 is expected to come back as a DateTime, so values are
            // converted to the column types. JOB stays the string "123".
            Assert.AreEqual(1, dt.Rows[0]["JBLEVEL"]);
            Assert.AreEqual(new DateTime(2005, 12, 7), dt.Rows[0]["JESTSD"]);

            // Modified, not Added, shows that the values were written into an existing accepted
            // row.
            Assert.AreEqual(DataRowState.Modified, dt.Rows[0].RowState);
        }

        /// <summary>
        /// Uses the same file as the valid-config test, but UpdateID is "other". Because the only
        /// UpdateRows block has id "unique", nothing is expected to be applied.
        /// </summary>
        [Test]
        public void Test_LoadAlternateUpdate()
        {
            //Set up the agent
            CustomFileConfigLoaderAgent agent = new CustomFileConfigLoaderAgent();
            WorkingSet ws = NewWorkingSet();

            agent.DataSetName = "myDataSet";
            agent.DataTableName = "myDataTable";
            agent.FileAbbreviation = "QQQ";
            agent.UpdateID = "other";
			agent.SourceTableName = "JCM_MASTER_JOB";
            agent.Columns.AddRange(new string[4] {"JOB", "JDESC", "JBLEVEL", "JESTSD"});
            agent.DomainServiceDataSetName = "blah";
            agent.DomainServiceDataTableName = "blahblahblah";

			//Create a config file
			string strConfigPath = GetConfigFilePath(agent.FileAbbreviation);
            Assert.IsFalse(File.Exists(strConfigPath));
            if (!Directory.Exists(Path.GetDirectoryName(strConfigPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strConfigPath));
            }
			StreamWriter writer = File.CreateText(strConfigPath);
            writer.Write("<FileConfiguration Abbreviation=\"QQQ\"><UpdateRows DataSetName=\"blah\" DataTableName=\"blahblahblah\" id=\"unique\"><UpdateRow><JOB>123</JOB><JDESC>My job</JDESC><JBLEVEL>1</JBLEVEL><JESTSD>2005-12-07</JESTSD></UpdateRow></UpdateRows></FileConfiguration>");
            writer.Flush();
            writer.Close();
			Assert.IsTrue(File.Exists(strConfigPath));

            agent.Activate(ws);

            //check out the custom config working set data
            Assert.IsTrue(ws.Contains(agent.DataSetName));
            DataSet ds = (DataSet) ws.GetValue(agent.DataSetName);
            Assert.IsTrue(ds.Tables.Contains(agent.DataTableName));
            DataTable dt = ds.Tables[agent.DataTableName];

            Assert.AreEqual(1, dt.Rows.Count);
            Assert.AreEqual(4, dt.Columns.Count);
            Assert.IsTrue(dt.Columns.Contains("JOB"));
            Assert.IsTrue(dt.Columns.Contains("JDESC"));
            Assert.IsTrue(dt.Columns.Contains("JBLEVEL"));
            Assert.IsTrue(dt.Columns.Contains("JESTSD"));

            // The row still exists, but every column is DBNull: the unmatched block contributes no
            // values.
            Assert.AreEqual(DBNull.Value, dt.Rows[0]["JOB"]);
            Assert.AreEqual(DBNull.Value, dt.Rows[0]["JDESC"]);
            Assert.AreEqual(DBNull.Value, dt.Rows[0]["JBLEVEL"]);
            Assert.AreEqual(DBNull.Value, dt.Rows[0]["JESTSD"]);

            // Unchanged confirms that no update touched the row.
            Assert.AreEqual(DataRowState.Unchanged, dt.Rows[0].RowState);
        }

        /// <summary>
        /// With ConfigType set to CT_INSERT, the agent is expected to read InsertRows/InsertRow
        /// elements and add one new row per element, so two elements yield two rows.
        /// </summary>
        [Test]
        public void Test_LoadFromInsert()
        {
            //Set up the agent
            CustomFileConfigLoaderAgent agent = new CustomFileConfigLoaderAgent();
            WorkingSet ws = NewWorkingSet();

            agent.DataSetName = "myDataSet";
            agent.DataTableName = "myDataTable";
            agent.FileAbbreviation = "QQQ";
            agent.UpdateID = "unique";
			agent.SourceTableName = "JCM_MASTER_JOB";
            agent.Columns.AddRange(new string[4] {"JOB", "JDESC", "JBLEVEL", "JESTSD"});
            agent.DomainServiceDataSetName = "blah";
            agent.DomainServiceDataTableName = "blahblahblah";
            agent.ConfigType = CustomFileConfigType.CT_INSERT;

			//Create a config file
			string strConfigPath = GetConfigFilePath(agent.FileAbbreviation);
            Assert.IsFalse(File.Exists(strConfigPath));
            if (!Directory.Exists(Path.GetDirectoryName(strConfigPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strConfigPath));
            }
			StreamWriter writer = File.CreateText(strConfigPath);
            // The two InsertRow elements differ only in JOB and JDESC, which lets the test check
            // row order and per-row values.
            writer.Write("<FileConfiguration Abbreviation=\"QQQ\"><InsertRows DataSetName=\"blah\" DataTableName=\"blahblahblah\" id=\"unique\"><InsertRow><JOB>123</JOB><JDESC>My job</JDESC><JBLEVEL>1</JBLEVEL><JESTSD>2005-12-07</JESTSD></InsertRow><InsertRow><JOB>1234</JOB><JDESC>djfa;lsd</JDESC><JBLEVEL>1</JBLEVEL><JESTSD>2005-12-07</JESTSD></InsertRow></InsertRows></FileConfiguration>");
            writer.Flush();
            writer.Close();
			Assert.IsTrue(File.Exists(strConfigPath));

            agent.Activate(ws);

            //check out the custom config working set data
            Assert.IsTrue(ws.Contains(agent.DataSetName));
            DataSet ds = (DataSet) ws.GetValue(agent.DataSetName);
            Assert.IsTrue(ds.Tables.Contains(agent.DataTableName));
            DataTable dt = ds.Tables[agent.DataTableName];

            Assert.AreEqual(2, dt.Rows.Count);
            Assert.AreEqual(4, dt.Columns.Count);
            Assert.IsTrue(dt.Columns.Contains("JOB"));
            Assert.IsTrue(dt.Columns.Contains("JDESC"));
            Assert.IsTrue(dt.Columns.Contains("JBLEVEL"));
            Assert.IsTrue(dt.Columns.Contains("JESTSD"));

            Assert.AreEqual("123", dt.Rows[0]["JOB"]);
            Assert.AreEqual("My job", dt.Rows[0]["JDESC"]);
            Assert.AreEqual(1, dt.Rows[0]["JBLEVEL"]);
            Assert.AreEqual(new DateTime(2005, 12, 7), dt.Rows[0]["JESTSD"]);

            Assert.AreEqual("1234", dt.Rows[1]["JOB"]);
            Assert.AreEqual("djfa;lsd", dt.Rows[1]["JDESC"]);
            Assert.AreEqual(1, dt.Rows[1]["JBLEVEL"]);
            Assert.AreEqual(new DateTime(2005, 12, 7), dt.Rows[1]["JESTSD"]);

            // Both rows are Added because they are new rows appended to the table, not edits to an
            // existing one.
            Assert.AreEqual(DataRowState.Added, dt.Rows[0].RowState);
            Assert.AreEqual(DataRowState.Added, dt.Rows[1].RowState);
        }

        #region Private methods

        private WorkingSet NewWorkingSet()
        {
            return new WorkingSet();
        }
	
        /// <summary>
        /// Every test path is rooted here; TearDown deletes this folder recursively.
        /// </summary>
        private string TempDSN
        {
            get
            {
				return Path.Combine(Sage.Configuration.LibraryManager.SharedConfigLocation,
					@"Tests\Test_CustomFileConfigLoaderAgent");
            }
        }

		private string GetConfigFilePath(string strAbbreviation)
		{
			// For "QQQ" this yields TempDSN\config\QQQ.xml.
			return Path.Combine(TempDSN, string.Format("config\\{0}.xml", strAbbreviation));
		}

        #endregion
    }
}
