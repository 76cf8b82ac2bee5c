namespace Sage.Business.CRE.SetupCentral
{
	/// <summary>
	/// The state of a setup task.
	/// </summary>
	public enum SetupTaskState
	{
		NotStarted,
		InProgress,
		Finished
	}

	/// <summary>
	/// Determines what type of check to perform.
	/// </summary>
	public enum CustomFileConfigType
	{
		/// <summary>
		/// CT_UPDATE is the default value, so an agent with no ConfigType set writes UpdateRows.
		/// </summary>
		CT_UPDATE, 
		CT_INSERT
	}
}
