using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

using Sage.Data.AOF;
using Sage.Data.CRE;
using Sage.Business.AOF;
using Sage.Configuration;
using Sage.Diagnostics;

namespace Sage.Business.CRE.SetupCentral
{
	/// <summary>
	/// Creates files based on XML configuration files.
	/// </summary>
	public class FileCreationService
	{
		#region -- Member Variables --

		private IConnectionInfo _connection;
		private ConfigurationService _config = new ConfigurationService();

		private const string FILE_ABBREVIATION = "Abbreviation";
		private const string XMLNODESPROCESSED = "XmlNodesProcessed";
		private const string BASE_COMMAND = @"SharedBusinessCommands:XmlDataUpdates";
        /// <summary>
        /// Abbreviations of files whose creation is under way on this call chain; a repeat means a
        /// dependency cycle.
        /// </summary>
        private Stack _filesInProgress = new Stack();
		#endregion

		/// <summary>
		/// The FileCreationService class constructor
		/// </summary>
		public FileCreationService(IConnectionInfo connection)
		{
			_connection = connection;
		}

		#region -- Methods --

		/// <summary>
		/// Creates a single file based on a file configuration.
		/// </summary>
		/// <param name="strFileAbbr">The abbreviation for the file.</param>
		public void CreateFile(string strFileAbbr)
		{
			XmlNode fileConfigNode = _config.FileConfiguration.GetFileConfiguration(strFileAbbr);

			if (fileConfigNode != null)
			{
				XmlNodeReader reader = new XmlNodeReader(fileConfigNode);
				reader.MoveToContent();

				if (reader[FILE_ABBREVIATION] != null)
				{
					// A file already on the stack means its dependencies lead back to it, so
					// recursing again would never end.
					if(_filesInProgress.Contains(reader[FILE_ABBREVIATION])) {
					    throw new StackOverflowException("There is a circular dependency between files.");
					}
					// The pop in the finally keeps the stack matched to the call chain even when a
					// dependency or command throws, so a later CreateFile call is not mistaken for
					// a cycle.
					try {
					    _filesInProgress.Push(reader[FILE_ABBREVIATION]);
					    // Dependencies are created before this file, so by the time this file's
					    // commands and overrides run, the files it relies on already exist.
					    _CreateDependentFiles(fileConfigNode, reader);

					    bool fileCreated = _CreateFile(fileConfigNode, reader);
					    // Required settings run whether or not the file was created now; the flag
					    // only decides if settings already recorded as applied are run again.
					    _ApplyRequiredSettings(fileConfigNode, reader, fileCreated);

					    if (fileCreated)
					    {
						    // Post-create commands run only for a file created in this call, never
						    // for one that already existed.
						    _PostFileCreate(fileConfigNode, reader);
					    }
                    } finally {
					    _filesInProgress.Pop();
					}
				}
			}
		}

        /// <summary>
        /// Executes a trial run of a file based on a file configuration.
        /// </summary>
        /// <param name="strFileAbbr">The abbreviation for the file.</param>
        /// <returns>A description of what a file creation would looks like if run.</returns>
	    public TrialRunInfo TrialRun(string strFileAbbr)
	    {
            // Stays null when no configuration exists for the abbreviation, so callers must check
            // for null.
            TrialRunInfo trialRunInfo = null;
            
            XmlNode fileConfigNode = _config.FileConfiguration.GetFileConfiguration(strFileAbbr);
	        if (fileConfigNode != null) {
                XmlNodeReader reader = new XmlNodeReader(fileConfigNode);
                reader.MoveToContent();

                trialRunInfo = new TrialRunInfo();
                // The trial command name is the base command with "_TrialRun" appended, for
                // example "SharedBusinessCommands:XmlDataUpdates_TrialRun"; the same three
                // override levels are walked as in a real creation.
                _ApplyAllOverrides(string.Format("{0}_TrialRun", BASE_COMMAND), fileConfigNode, reader[FILE_ABBREVIATION], trialRunInfo);
            }

            return trialRunInfo;
	    }

		/// <summary>
		/// Creates all files defined in the file configuration file.
		/// </summary>
		/// <returns>True if all file creations where successful, false otherwise.</returns>
		public bool CreateAllFiles()
		{
			bool bResult = true;
			StringCollection fileSpecs = _config.FileConfiguration.FileSpecifications;

			// One failing file does not stop the rest; its error is logged and the overall result
			// becomes false.
			foreach(string strFileAbbr in fileSpecs)
			{
				try
				{
					CreateFile(strFileAbbr);
				}
				catch (Exception e)
				{
					bResult = false;
					EventLogger.WriteMessage(this.GetType().Name, 
						string.Format("Create file failed on {0}.\n\nSee next event for exception details.", 
						strFileAbbr), MessageType.Information);
					EventLogger.LogException(e);
				}
			}
			
			return bResult;
		}

		#endregion

		#region -- Helper Methods --

		private bool _CreateFile(XmlNode fileConfigNode, XmlNodeReader reader)
		{
			bool bFileCreated = false;

			// All four attributes must be present and non-empty; otherwise an XmlException is
			// thrown before any file check or command runs.
			if (reader["Service"] != null && reader["Service"].Length > 0 &&
				reader["CreateFileCommand"] != null && reader["CreateFileCommand"].Length > 0 &&
				reader["BaseFileName"] != null && reader["BaseFileName"].Length > 0 &&
				reader["Extension"] != null && reader["Extension"].Length > 0)
			{
				// If the file does exist - skip it.
				EntityService es = new EntityService(_connection);
                Hashtable fileParams = new Hashtable();
				fileParams.Add("@filename", reader["BaseFileName"]);
				fileParams.Add("@extension", reader["Extension"]);
                Hashtable fileExists = es.ExecuteAndReturn("DataFolderConfigurationService:FileExists", fileParams, 
					"FileExists");

				// Only an explicit false result creates the file; a null result or a missing key
				// is treated like an existing file and nothing is created.
				if (fileExists != null &&
					fileExists.Contains("FileExists") &&
					fileExists["FileExists"].Equals(false))
				{
					// Otherwise - create it.
					DefaultOverridesXmlCreator monitor = new DefaultOverridesXmlCreator();

					// The command is built as "Service:CreateFileCommand".
					String strCommand = string.Format("{0}:{1}", reader["Service"], reader["CreateFileCommand"]);
					es.Execute(strCommand);
					bFileCreated = true;

					// Overrides are applied only right after a file is created here, so an
					// existing file never receives them again through this path.
					_ApplyAllOverrides(BASE_COMMAND, fileConfigNode, reader[FILE_ABBREVIATION], monitor);
				}
			}
			else
			{
                throw new XmlException(string.Format("The {0} node is missing one or more of the required attributes",
                    reader[FILE_ABBREVIATION]));
			}
            return bFileCreated;
		}

        /// <summary>
        /// This consolodates all of the different types of config files:
        /// 1. The system config file - config/Update_Tables.xml
        /// 2. The industry config file - config/&lt;industryname&gt;/ref/Update_Tables.xml
        /// 3. The custom config file - &lt;companyname&gt;/&lt;yearend&gt;/config/&lt;industryname&gt;_Update_Tables.xml
        /// </summary>
        ///
        /// <remarks>
        /// This method calls <see cref="_ApplyCustomOverrides"/> and <see cref="_ApplyIndustryOverrides"/>
        /// </remarks>
        ///
        /// <param name="command">The command that should be sent to the xml data update provider</param>
        /// <param name="fileConfigNode">The Update_Tables.xml</param>
        /// <param name="strFileAbbr">The file abbreviation that should be applied</param>
        /// <param name="monitor">The monitor object that is called back with the applied nodes</param>
	    private void _ApplyAllOverrides(string command, XmlNode fileConfigNode, string strFileAbbr, IFileCreationServiceMonitor monitor) {
            EntityService es = new EntityService(_connection);

            // load the system config file
            Hashtable updateParams = new Hashtable();
            updateParams.Add("XmlDataUpdatesNode", fileConfigNode);
            
            Hashtable updateRslts = es.ExecuteAndReturn(command, updateParams, XMLNODESPROCESSED);
            // The result's processed-nodes entry is converted with ToString without a null check,
            // so a result that lacks it throws here.
            if ((monitor != null) && (updateRslts != null)) {
                // Order is static, then industry, then custom, so each later level is applied
                // after the earlier one and its values are the ones left in place.
                monitor.MonitorAppliedNodes(updateRslts[XMLNODESPROCESSED].ToString(), fileConfigNode, OverrideLevels.Static);
            }

            // load the industry config file
			_ApplyIndustryOverrides(command, strFileAbbr, monitor);

            // load the custom config file
			_ApplyCustomOverrides(command, strFileAbbr, monitor);
	    }

        private void _ApplyIndustryOverrides(string command, string strFileAbbr, IFileCreationServiceMonitor monitor) {
            XmlNode fileConfigNode = _config.Industry.GetFileConfiguration(strFileAbbr);
	        if (fileConfigNode != null) {
                EntityService es = new EntityService(_connection);

                Hashtable updateParams = new Hashtable();
                updateParams.Add("XmlDataUpdatesNode", fileConfigNode);

                Hashtable updateRslts = es.ExecuteAndReturn(command, updateParams, XMLNODESPROCESSED);
                if ((updateRslts != null) && (monitor != null)) {
                    monitor.MonitorAppliedNodes(updateRslts[XMLNODESPROCESSED].ToString(), fileConfigNode, OverrideLevels.Industry);
                }

                // process reference files
                XmlNodeList references = fileConfigNode.SelectNodes("./Reference");
                foreach (XmlNode reference in references) {
                    // A Reference element without a Filespec attribute throws here; an empty one
                    // is skipped.
                    string fileSpec = reference.Attributes["Filespec"].InnerText;
                    if (fileSpec.Length > 0) {
                        // get all files in the given directory that match the file spec
                        string[] referenceFiles = Directory.GetFiles(IndustryConfiguration.ReferenceFilesBasePath, fileSpec);
                        foreach (string referenceFile in referenceFiles) {
                            XmlDocument referenceFileDoc = new XmlDocument();
                            referenceFileDoc.Load(referenceFile);
                            // The same parameter table is reused, so it is cleared to keep exactly
                            // one update node per command.
                            updateParams.Clear();
                            updateParams.Add("XmlDataUpdatesNode", referenceFileDoc);

                            updateRslts = es.ExecuteAndReturn(command, updateParams, XMLNODESPROCESSED);
                            if ((updateRslts != null) && (monitor != null)) {
                                monitor.MonitorAppliedNodes(updateRslts[XMLNODESPROCESSED].ToString(),
                                    referenceFileDoc, OverrideLevels.Industry);
                            }
                        }
                    }
                }
            }
	    }

        private void _ApplyCustomOverrides(string command, string strFileAbbr, IFileCreationServiceMonitor monitor) {
            XmlNode fileConfigNode = FileConfiguration.GetCustomConfiguration(strFileAbbr);
            if (fileConfigNode != null) {
                EntityService es = new EntityService(_connection);
                Hashtable updateParams = new Hashtable();
                updateParams.Add("XmlDataUpdatesNode", fileConfigNode);

                Hashtable updateRslts = es.ExecuteAndReturn(command, updateParams, XMLNODESPROCESSED);
                if ((updateRslts != null) && (monitor != null)) {
                    monitor.MonitorAppliedNodes(updateRslts[XMLNODESPROCESSED].ToString(), fileConfigNode, OverrideLevels.Custom);
                }
            }
        }

        /// <summary>
        /// Apply all required setting to the file if:
        /// 1. It was just created, or
        /// 2. It has never been applied before
        /// </summary>
        /// <param name="fileConfigNode">The node where the setting resides</param>
        /// <param name="reader">The reader containing the file information</param>
        /// <param name="bFileCreated">A flag indicating whether the file has just been created or not</param>
		private void _ApplyRequiredSettings(XmlNode fileConfigNode, XmlNodeReader reader, bool bFileCreated)
		{
			XmlNodeList requiredSettings = null;

			// A whole document needs the path to start at its root element name, while an element
			// node is searched from its own children.
			if (fileConfigNode is XmlDocument)
			{
				requiredSettings = fileConfigNode.SelectNodes(string.Format("{0}/RequiredSetting", reader.Name));
			}
			else
			{
				requiredSettings = fileConfigNode.SelectNodes("./RequiredSetting");
			}

			if (requiredSettings != null)
			{
				DefaultOverridesXmlCreator monitor = new DefaultOverridesXmlCreator();

				// Check if a RequiredSetting node has been applied 
				// before by a given ID
				foreach (XmlNode requiredSetting in requiredSettings)
				{
					XmlNodeReader requiredSettingReader = new XmlNodeReader(requiredSetting);
					requiredSettingReader.MoveToContent();

					// Settings without an ID are skipped, because the ID is the key that records
					// whether a setting was applied.
					if (!string.IsNullOrEmpty(requiredSettingReader["ID"]))
					{
						_ApplyRequiredSetting(requiredSettingReader["ID"],
                            requiredSetting, monitor, bFileCreated);
					}
				}
			}
		}

        /// <remarks>
        /// This method is intended to be called only from <see cref="_ApplyRequiredSettings"/>.
        /// </remarks>
        private void _ApplyRequiredSetting(string settingID, XmlNode requiredSetting,
                IFileCreationServiceMonitor monitor, bool bFileCreated) {
            string path = "FileCreationService\\AppliedRequiredSettings";
            IDataStore dataStore = _config.DataFolderSettings.DataStore;

            // A setting runs once per data folder unless the file was just created, in which case
            // every setting runs again.
            if ((dataStore.GetBooleanValue(path, settingID) == false) || bFileCreated) {
                EntityService es = new EntityService(_connection);

                Hashtable requiredSettingParams = new Hashtable();
                requiredSettingParams.Add("XmlDataUpdatesNode", requiredSetting);
				
                Hashtable requiredSettingRslt = es.ExecuteAndReturn(BASE_COMMAND, requiredSettingParams,
                    XMLNODESPROCESSED);
                if ((monitor != null) && (requiredSettingRslt != null)) {
                    monitor.MonitorAppliedNodes(requiredSettingRslt[XMLNODESPROCESSED].ToString(),
                        requiredSetting, OverrideLevels.Static);
                }

                // Recorded only after the command returns, so a setting whose command throws is
                // tried again on the next run.
                dataStore.SetValue(path, settingID, true);
            }
        }

        private void _PostFileCreate(XmlNode fileConfigNode, XmlNodeReader reader)
		{
			XmlNode PostFileCreateNode = null;

			if (fileConfigNode is XmlDocument)
			{
				PostFileCreateNode = 
					fileConfigNode.SelectSingleNode(string.Format("{0}/PostFileCreate", reader.Name));
			}
			else
			{
				PostFileCreateNode = fileConfigNode.SelectSingleNode("./PostFileCreate");
			}

			if (PostFileCreateNode != null)
			{
				XmlNodeReader PostCreateFileReader = new XmlNodeReader(PostFileCreateNode);
				PostCreateFileReader.MoveToContent();

				if (PostCreateFileReader["Service"] != null && PostCreateFileReader["Command"] != null)
				{
					String strService = PostCreateFileReader["Service"];
					String strCommand = PostCreateFileReader["Command"];

					// Both attributes must be non-empty; otherwise no command runs and nothing is
					// reported.
					if (!string.IsNullOrEmpty(strService) && !string.IsNullOrEmpty(strCommand))
					{
						EntityService es = new EntityService(_connection);
						es.Execute(string.Format("{0}:{1}", strService, strCommand));
					}
				}
			}
		}

		/// <summary>
		/// Check dependencies of each node and create the related files
		/// </summary>
		/// <param name="fileConfigNode">The top level xml node containing the file abbr and dependencies.</param>
		/// <param name="reader">The reader containing the file information</param>
		private void _CreateDependentFiles(XmlNode fileConfigNode, XmlNodeReader reader)
		{
			XmlNodeList dependenciesList = null;

			if (fileConfigNode is XmlDocument)
			{
				dependenciesList = fileConfigNode.SelectNodes(string.Format("{0}/Dependency", reader.Name));
			}
			else
			{
				dependenciesList = fileConfigNode.SelectNodes("./Dependency");
			}

			foreach (XmlNode dependencyNode in dependenciesList)
			{
				XmlNodeReader dependentReader = new XmlNodeReader(dependencyNode);
				dependentReader.MoveToContent();

				// Dependency elements with an empty or missing abbreviation are skipped.
				if (dependentReader[FILE_ABBREVIATION] != null && dependentReader[FILE_ABBREVIATION].Length > 0)
				{
					// The recursion goes through the public CreateFile so the in-progress stack
					// sees each dependency and catches cycles.
					this.CreateFile(dependentReader[FILE_ABBREVIATION]);
				}
			}
		}
		
		#endregion
	}
}
