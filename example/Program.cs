/*
 * Drives the library on the data folder named by the first argument. It opens the folder as the
 * current accounting connection, prints the setup tasks and industries, and selects an industry.
 * It then edits a GLM setting through a loader agent and an updater agent that share one working
 * set, creates the data files and finishes the first task.
 */
using System;
using System.Data;
using System.IO;

using Sage.AOF;
using Sage.Data.CRE;

namespace Sage.Business.CRE.SetupCentral.Example
{
	/// <summary>
	/// Plays the host of the library: opens a data folder and drives the services and agents.
	/// Usage: Example.exe &lt;data folder&gt;
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			// Without an argument, args[0] throws before anything runs; a folder that already
			// exists is kept as it is.
			Directory.CreateDirectory(args[0]);
			// The connection must be set before the service is built, because the settings the
			// services read and write sit in the current connection's data folder.
			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo(Path.GetFullPath(args[0])));
			ConfigurationService config = new ConfigurationService();

			foreach (string task in config.SetupTasks)
				Console.WriteLine("Task {0}: {1}", task, config.GetSetupTaskState(task));
			Console.WriteLine("Next task: {0}", config.NextTask);

			foreach (DataRow industry in config.Industry.Industries.Rows)
				Console.WriteLine("Industry: {0} ({1})", industry[IndustryConfiguration.IndustryName_Column], industry[IndustryConfiguration.IndustryId_Column]);
			// The selection is kept in the data folder, so services created later also see
			// HOMEBUILDER.
			config.Industry.SelectedIndustry = "HOMEBUILDER";
			Console.WriteLine("Selected industry: {0}", config.Industry.SelectedIndustry);

			// Load the GLM set-up row into the working set, change it and save it as custom configuration.
			WorkingSet ws = new WorkingSet();
			CustomFileConfigLoaderAgent loader = new CustomFileConfigLoaderAgent();
			loader.DataSetName = "GLMSetup";
			loader.DataTableName = "Setup";
			loader.FileAbbreviation = "GLM";
			loader.UpdateID = "Suspense";
			loader.SourceTableName = "GLM_SETUP";
			loader.Columns.Add("GSSUSPENSE");
			loader.DomainServiceDataSetName = "GLMData";
			loader.DomainServiceDataTableName = "GLM_SETUP";
			loader.Activate(ws);
			((DataSet) ws.GetValue("GLMSetup")).Tables["Setup"].Rows[0]["GSSUSPENSE"] = "9000";

			// Runs after the loader and the edit, with the same data set and table names, so it
			// saves the row with GSSUSPENSE set to 9000.
			CustomFileConfigUpdaterAgent updater = new CustomFileConfigUpdaterAgent();
			updater.DataSetName = "GLMSetup";
			updater.DataTableName = "Setup";
			updater.FileAbbreviation = "GLM";
			updater.UpdateID = "Suspense";
			updater.DomainServiceName = "GLMDataService";
			updater.GetCommand = "GetData";
			updater.UpdateCommand = "SaveData";
			updater.DomainServiceDataSetName = "GLMData";
			updater.DomainServiceDataTableName = "GLM_SETUP";
			updater.Activate(ws);

			FileCreationService files = new FileCreationService(CurrentConnectionInfo.GetAccountingInfo());
			Console.WriteLine("Trial run of GLM: {0}", files.TrialRun("GLM"));
			Console.WriteLine("All files created: {0}", files.CreateAllFiles());

			// Once the first task is finished, NextTask moves past it, because the next task
			// follows the last finished one.
			config.SetSetupTaskState(config.SetupTasks[0], SetupTaskState.Finished);
			Console.WriteLine("Next task: {0}", config.NextTask);
			Console.WriteLine("Default settings of {0}: {1}", config.SetupTasks[0],
				new DefaultOverridesXmlCreator().GetAbbreviationSpecificXmlFile(config.SetupTasks[0]));
		}
	}
}
