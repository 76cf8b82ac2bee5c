using System.IO;
using NUnit.Framework;
using Sage.Configuration;
using Sage.Data.CRE;

namespace Sage.Business.CRE.SetupCentral.Tests
{
	/// <summary>
	/// Base of the fixtures whose tests each run on a new data folder, named after the fixture and
	/// opened as the current accounting connection.
	/// </summary>
	public abstract class DataFolderFixture
	{
		[SetUp]
		public void OpenDataFolder()
		{
			Directory.CreateDirectory(TempDSN);
			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo(TempDSN));
		}

		[TearDown]
		public void DeleteDataFolder()
		{
			Directory.Delete(TempDSN, true);
		}

		protected string TempDSN
		{
			get
			{
				return Path.Combine(LibraryManager.SharedConfigLocation, @"Tests\" + GetType().Name);
			}
		}
	}
}
