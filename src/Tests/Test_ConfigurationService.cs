using System;
using NUnit.Framework;

namespace Sage.Business.CRE.SetupCentral.Tests
{
	/// <summary>
	/// Unit tests for the ConfigurationService class, on the shipped task files.
	/// </summary>
	[TestFixture]
	public class Test_ConfigurationService : DataFolderFixture
	{
		[Test]
		public void Test_TaskStates()
		{
			ConfigurationService config = new ConfigurationService();

			// Sequence order, not file-name order.
			CollectionAssert.AreEqual(new string[] {"Company", "Accounts", "Jobs"}, config.SetupTasks);
			Assert.AreEqual("Company", config.NextTask);
			Assert.IsFalse(config.AnyTaskHasStarted);

			// A task in progress has started but not finished.
			config.SetSetupTaskState("Company", SetupTaskState.InProgress);
			Assert.IsTrue(config.AnyTaskHasStarted);
			Assert.IsFalse(config.AnyTaskHasFinished);

			// States are kept in the data folder, so a new service sees them.
			config.SetSetupTaskState("Accounts", SetupTaskState.Finished);
			config = new ConfigurationService();
			Assert.AreEqual(SetupTaskState.Finished, config.GetSetupTaskState("Accounts"));
			Assert.AreEqual(SetupTaskState.InProgress, config.GetSetupTaskState("Company"));
			Assert.IsTrue(config.AnyTaskHasFinished);

			// The next task follows the last finished one, even with an earlier one unfinished.
			Assert.AreEqual("Jobs", config.NextTask);
			Assert.IsTrue(config.AllPriorTasksAreComplete("Company"));
			Assert.IsFalse(config.AllPriorTasksAreComplete("Jobs"));

			config.SetupCentralState = SetupTaskState.InProgress;
			Assert.AreEqual(SetupTaskState.InProgress, new ConfigurationService().SetupCentralState);

			Assert.Throws<ArgumentException>(delegate { config.GetTaskConfiguration("Unknown"); });
		}
	}
}
