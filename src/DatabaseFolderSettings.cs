using System;
using System.IO;

using Sage.Configuration;
using Sage.Data.CRE;

namespace Sage.Business.CRE.SetupCentral
{
	/// <summary>
	/// The settings of the current accounting connection's data folder: its config folder, its
	/// settings store and the overall setup state kept in that store.
	/// </summary>
	public class DatabaseFolderSettings
	{
		private const string _setupStatePath = "SetupCentral";
		private const string _setupStateKey = "SetupState";

		#region Public Properties

		/// <summary>
		/// The config folder of the data folder, created when missing.
		/// </summary>
		public string DataFolderConfigFolder
		{
			get
			{
				string folder = Path.Combine(CurrentConnectionInfo.GetAccountingInfo().DataFolder, "config");
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		/// <summary>
		/// The data folder's settings store; null when no accounting connection is set.
		/// </summary>
		public IDataStore DataStore
		{
			get
			{
				IDataStore dataStore = null;
				if (CurrentConnectionInfo.GetAccountingInfo() != null)
				{
					dataStore = new XmlFileDataStore(Path.Combine(DataFolderConfigFolder, "DataStore.xml"));
				}
				return dataStore;
			}
		}

		/// <summary>
		/// The overall setup state; NotStarted when unset or when there is no data store.
		/// </summary>
		public SetupTaskState SetupState
		{
			get
			{
				SetupTaskState state = SetupTaskState.NotStarted;
				IDataStore dataStore = DataStore;
				if (dataStore != null)
				{
					string value = dataStore.GetValue(_setupStatePath, _setupStateKey);
					if (value.Length > 0)
						state = (SetupTaskState) Enum.Parse(typeof(SetupTaskState), value);
				}
				return state;
			}
			set
			{
				IDataStore dataStore = DataStore;
				if (dataStore != null)
				{
					dataStore.SetValue(_setupStatePath, _setupStateKey, value.ToString());
				}
			}
		}

		#endregion
	}
}
