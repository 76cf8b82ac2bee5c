/*
 * Locates the Setup Central task definition files and tracks how far each task has got. Each task
 * is an XML file in the shared configuration folder whose root element carries an ID and a
 * Sequence attribute. ReadSetupTasks scans these files once, orders the IDs by sequence and maps
 * each ID to its file. Per-task states are stored in the data folder's data store under the
 * SetupTaskStates section; GetSetupTaskState reads them and SetSetupTaskState writes them.
 * NextTask, AllPriorTasksAreComplete and the two Any properties combine the ordered task list with
 * those stored states.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Sage.Configuration;

namespace Sage.Business.CRE.SetupCentral
{
	[CLSCompliant(false)]
	public class ConfigurationService
	{
		/// <summary>
		/// Created by its property on first use and then shared for the life of this instance; the
		/// next two fields follow the same pattern.
		/// </summary>
		private IndustryConfiguration _industryConfiguration;
		private DatabaseFolderSettings _dataFolderSettings;
		private FileConfiguration _fileConfiguration;
		/// <summary>
		/// Task IDs in ascending Sequence order; stays null until ReadSetupTasks completes a full
		/// scan.
		/// </summary>
		private StringCollection _setupTasks;
		/// <summary>
		/// Maps each task ID to the full path of its XML file; rebuilt at the start of every scan.
		/// </summary>
		private Hashtable _configFileMap;
		/// <summary>
		/// Data store section that holds one value per task ID, stored as the enum name of its
		/// state.
		/// </summary>
		private const string _taskStatesPath = "SetupTaskStates";
						
		public ConfigurationService()
		{
		}

		#region Public Methods and Properties

		public IndustryConfiguration Industry
		{
			get
			{
				if (_industryConfiguration == null)
				{
					_industryConfiguration = new IndustryConfiguration();
				}
				return _industryConfiguration;
			}
		}

		public DatabaseFolderSettings DataFolderSettings
		{
			get
			{
				if (_dataFolderSettings == null)
					_dataFolderSettings = new DatabaseFolderSettings();
				return _dataFolderSettings;
			}
		}

		public FileConfiguration FileConfiguration
		{
			get
			{
				if (_fileConfiguration == null)
				{
					_fileConfiguration = new FileConfiguration();
				}
				return _fileConfiguration;
			}
		}

		/// <summary>
		/// The first read triggers the folder scan; later reads return the cached list, so task
		/// files added afterwards are not seen by this instance.
		/// </summary>
		public StringCollection SetupTasks
		{
			get
			{
				ReadSetupTasks();
				return _setupTasks;
			}
		}

		public static string SetupCentralFilesFolder
		{
			get
			{
				return Path.Combine(TaskConfigurationFolder, "Files");
			}
		}

		public static string SetupCentralSupportingFilesFolder
		{
			get
			{
				return Path.Combine(TaskConfigurationFolder, "Supporting Files");
			}
		}

		/// <summary>
		/// Both the Files and the Supporting Files folders sit beneath this folder.
		/// </summary>
		public static string TaskConfigurationFolder
		{ 
			get
			{
				return Path.Combine(LibraryManager.SharedConfigLocation, @"CRE\SetupCentral");
			}
		} 

		/// <summary>
		/// The overall setup state is held by DatabaseFolderSettings, not in the per-task section.
		/// </summary>
		public SetupTaskState SetupCentralState
		{
			get
			{
				return DataFolderSettings.SetupState;
			} 
			set
			{
				DataFolderSettings.SetupState = value;
			}
		}

		/// <summary>
		/// Walks backwards from the last task and stops at the first Finished one, so the result is
		/// the earliest task after the last finished task. With A Finished, B Started and C
		/// NotStarted, it returns B. It returns the first task if none has finished, and an empty
		/// string if the last task has finished.
		/// </summary>
		public string NextTask
		{
			get
			{
				string nextTask = "";

				if ((SetupTasks != null) && (SetupTasks.Count > 0))
				{
					for (int i = SetupTasks.Count - 1; i >= 0; i--)
					{
						if (this.GetSetupTaskState(SetupTasks[i]) == SetupTaskState.Finished)
							break;
						nextTask = SetupTasks[i];
					}
				}

				return nextTask;
			}
		}

		public bool AnyTaskHasFinished
		{
			get
			{
				bool anyFinished = false;

				foreach (string sTask in SetupTasks)
				{
					if (GetSetupTaskState(sTask) == SetupTaskState.Finished)
					{
						anyFinished = true;
						break;
					}
				}
				return anyFinished;
			}
		}

		/// <summary>
		/// Any stored state other than NotStarted counts, including Finished; a missing or
		/// unreadable value reads as NotStarted and does not count.
		/// </summary>
		public bool AnyTaskHasStarted
		{
			get
			{
				bool anyStarted = false;

				foreach (string sTask in SetupTasks)
				{
					if (GetSetupTaskState(sTask) != SetupTaskState.NotStarted)
					{
						anyStarted = true;
						break;
					}
				}
				return anyStarted;
			}
		}

		/// <summary>
		/// Loads the task file into a new document on every call; an unknown task ID throws from
		/// GetConfigFilePath.
		/// </summary>
		public XmlNode GetTaskConfiguration(string taskID)
		{
			XmlNode specsNode = null;
			string specPath = GetConfigFilePath(taskID);
			if (specPath.Length > 0)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(specPath);
				specsNode = doc;
			}
			return specsNode;
		}

		/// <summary>
		/// An unregistered ID raises ArgumentException here, whereas FileConfiguration's lookup
		/// returns an empty string instead.
		/// </summary>
		public string GetConfigFilePath(string taskID)
		{
			ReadSetupTasks();
			string path = "";
			if (_configFileMap.Contains(taskID))
			{
				path = (string) _configFileMap[taskID];
			}
			else
			{
				throw new ArgumentException(string.Format("Unsupported setup task ID: {0}", taskID));
			}
			return path;
		}

		/// <summary>
		/// Returns NotStarted when there is no data store, when no value is stored, or when the
		/// stored value does not parse.
		/// </summary>
		public SetupTaskState GetSetupTaskState(string taskID)
		{
			SetupTaskState sState = SetupTaskState.NotStarted;

			if (DataFolderSettings.DataStore != null)
			{
				string sValue = DataFolderSettings.DataStore.GetValue(_taskStatesPath, taskID);
				if (sValue.Length > 0)
				{
					try
					{
						// Enum.Parse is case-sensitive and also accepts numeric strings.
						sState = (SetupTaskState) Enum.Parse(typeof(SetupTaskState), sValue);
					}
					catch
					{
						// Just allow the default value to be returned if there was an error
					}
				}
			}
			return sState;
		}

		/// <summary>
		/// Writes the enum name so GetSetupTaskState can parse it back; without a data store the
		/// write is silently dropped.
		/// </summary>
		public void SetSetupTaskState(string taskID, SetupTaskState state)
		{
			if (DataFolderSettings.DataStore != null)
				DataFolderSettings.DataStore.SetValue(_taskStatesPath, taskID, state.ToString());
		}

		/// <summary>
		/// Checks the tasks in sequence order up to taskID. With A Finished, B Started and C as
		/// taskID, the result is false. If taskID is not in the list, every task is checked. A null
		/// or empty taskID returns true.
		/// </summary>
		public bool AllPriorTasksAreComplete(string taskID)
		{
			bool result = true;
			if ((SetupTasks != null) && (SetupTasks.Count > 0) && !string.IsNullOrEmpty(taskID))
			{
				for (int idx = 0; (idx < SetupTasks.Count) && result; idx++)
				{
					if (SetupTasks[idx] == taskID)
						break;
					else if (GetSetupTaskState(SetupTasks[idx]) != SetupTaskState.Finished)
					{
						result = false;
					}
				}
			}
			return result;
		}
		#endregion

		#region Private helpers

		private void ReadSetupTasks()
		{
			if (_setupTasks == null)
			{
				StringCollection setupTasks = new StringCollection();
				_configFileMap = new Hashtable();
				Hashtable taskOrder = new Hashtable();
				ArrayList seqList = new ArrayList();
				
				string[] sFiles = Directory.GetFiles(TaskConfigurationFolder, "*.xml");
				foreach (string sFileName in sFiles)
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(sFileName);
					XmlNodeReader reader = new XmlNodeReader(doc);
					reader.MoveToContent();

 					// MoveToContent places the reader on the root element, so these are root
 					// attributes; files missing either attribute are skipped.
 					if (!string.IsNullOrEmpty(reader["ID"]) && !string.IsNullOrEmpty(reader["Sequence"]))
					{
						// A Sequence value that is not numeric or does not fit in Int16 throws,
						// which aborts the scan.
						int seq = XmlConvert.ToInt16(reader["Sequence"]);
						seqList.Add(seq);

						// A second file with the same Sequence throws here too, so no task is dropped.
						taskOrder.Add(seq, reader["ID"]);
						// A duplicate ID also throws here.
						_configFileMap.Add(reader["ID"], sFileName);
					}
				}

				// Sorting the sequence numbers and then looking each one up in taskOrder yields
				// the IDs in ascending sequence. For example, files with Sequence 20 and 5 produce
				// the task for 5 first.
				seqList.Sort();
				for (int idx = 0; idx < seqList.Count; ++idx)
				{
					int nNextSeq = (int) seqList[idx];
					setupTasks.Add((string) taskOrder[nNextSeq]);
				}
				// Cached only after a full read, so a read that throws is tried again on the next call.
				_setupTasks = setupTasks;
			}
		}
		#endregion

	}

}
