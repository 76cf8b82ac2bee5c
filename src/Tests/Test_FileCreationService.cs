/*
 * Tests FileCreationService against a circular dependency. Before each test, SetUp writes two
 * configuration files, QQQ and PPP, into the shared SetupCentral Files folder, each naming the
 * other as a Dependency. It then points the current accounting connection at a temporary
 * directory, which the tests read back to build the service. TearDown removes both files and the
 * directory so later runs start clean.
 */
using System;
using System.IO;
using NUnit.Framework;
using Sage.Data.CRE;
using Sage.Configuration;

namespace Sage.Business.CRE.SetupCentral.Tests
{
	/// <summary>
	/// Unit tests for the FileCreationService class.
	/// </summary>
	[TestFixture]
	public class Test_FileCreationService
	{
		[SetUp]
		public void SetUp()
		{
			if (File.Exists(QQQFilePath))
			{
				File.Delete(QQQFilePath);
			}

			StreamWriter sw = File.CreateText(QQQFilePath);
			// QQQ depends on PPP, and the file written below has PPP depend on QQQ, which closes
			// the cycle that Test_CircularDependencies relies on.
			sw.Write("<FileConfiguration Abbreviation=\"QQQ\"><Dependency Abbreviation=\"PPP\" /></FileConfiguration>");
			sw.Close();

			if (File.Exists(PPPFilePath))
			{
				File.Delete(PPPFilePath);
			}

			sw = File.CreateText(PPPFilePath);
			sw.Write("<FileConfiguration Abbreviation=\"PPP\"><Dependency Abbreviation=\"QQQ\" /></FileConfiguration>");
			sw.Close();

			if (!Directory.Exists(TempDSN))
			{
				Directory.CreateDirectory(TempDSN);
			}

			// The tests build FileCreationService from GetAccountingInfo, so this call decides
			// which data location the service sees.
			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo(TempDSN));
		}

		[TearDown]
		public void TearDown()
		{
			// The two configuration files sit outside TempDSN, so deleting that directory alone
			// would leave them behind for the next run.
			if (File.Exists(QQQFilePath))
			{
				File.Delete(QQQFilePath);
			}

			if (File.Exists(PPPFilePath))
			{
				File.Delete(PPPFilePath);
			}

			if (Directory.Exists(TempDSN))
			{
				Directory.Delete(TempDSN, true);
			}

		}

		[Test]
		public void Test_CreateNotSupportedFile()
		{
			FileCreationService fcs = new FileCreationService(CurrentConnectionInfo.GetAccountingInfo());
			// There is no assertion here: the test passes as long as CreateFile returns without
			// throwing for an abbreviation that has no configuration file.
			fcs.CreateFile("ZZZ");
		}

		[Test]
		public void Test_CircularDependencies()
		{
			FileCreationService fcs = new FileCreationService(CurrentConnectionInfo.GetAccountingInfo());

			try
			{
				fcs.CreateFile("QQQ");
				// This line is reached only if CreateFile returns normally. Any exception other
				// than StackOverflowException is not caught here and fails the test.
				Assert.Fail("CreateFile should fail with circular dependencies");
			}
			catch (AssertionException assertEx)
			{
				// Rethrow if an assertException is caught
				throw assertEx;
			}
			catch (StackOverflowException)
			{
				// Swallow the stack overflow exception that should occur, but rethrow any other exceptions
			}

			try
			{
				// Starting from PPP walks the same cycle from the other end.
				fcs.CreateFile("PPP");
				Assert.Fail("CreateFile should fail with circular dependencies");
			}
			catch (AssertionException assertEx)
			{
				// Rethrow if an assertException is caught
				throw assertEx;
			}
			catch (StackOverflowException)
			{
				// Swallow the stack overflow exception that should occur, but rethrow any other exceptions
			}
		}

		private string QQQFilePath
		{
			get
			{
				return Path.Combine(LibraryManager.SharedConfigLocation, @"CRE\SetupCentral\Files\QQQ.xml");
			}
		}

		private string PPPFilePath
		{
			get
			{
				return Path.Combine(LibraryManager.SharedConfigLocation, @"CRE\SetupCentral\Files\PPP.xml");
			}
		}

		private string TempDSN
		{
			get
			{
				return Path.Combine(LibraryManager.SharedConfigLocation, @"Tests\Test_FileCreationService");
			}
		}
	}
}
