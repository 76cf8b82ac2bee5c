// Stand-in for the platform's connection information: an accounting connection is its data folder.
namespace Sage.Data.AOF
{
	public interface IConnectionInfo
	{
		string DataFolder { get; }
	}
}

namespace Sage.Data.CRE
{
	public class AccountingConnectionInfo : Sage.Data.AOF.IConnectionInfo
	{
		private string _dataFolder;

		public AccountingConnectionInfo(string dataFolder)
		{
			_dataFolder = dataFolder;
		}

		public string DataFolder
		{
			get { return _dataFolder; }
		}
	}

	/// <summary>
	/// The accounting connection the host has open.
	/// </summary>
	public static class CurrentConnectionInfo
	{
		private static AccountingConnectionInfo _accountingInfo;

		public static void SetAccountingInfo(AccountingConnectionInfo accountingInfo)
		{
			_accountingInfo = accountingInfo;
		}

		public static AccountingConnectionInfo GetAccountingInfo()
		{
			return _accountingInfo;
		}
	}
}
