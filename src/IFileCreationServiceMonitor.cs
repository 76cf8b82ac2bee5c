using System.Xml;

namespace Sage.Business.CRE.SetupCentral
{
	/// <summary>
	/// Defines the different levels of overrides for the script files.
	/// </summary>
	public enum OverrideLevels
	{
		/// <summary>
		/// Values rise with the level: Static 0, Industry 1, Custom 2.
		/// </summary>
		Static = 0,
		Industry = 1,
		Custom = 2
	}

	/// <summary>
	/// An interface for a monitor service.
	/// </summary>
	public interface IFileCreationServiceMonitor
	{
		/// <summary>
		/// Called when an xml file is parsed in the creation process
		/// to report the nodes applied while a file is built.
		/// </summary>
		void MonitorAppliedNodes(string strXmlNode, XmlNode baseNode, OverrideLevels overrideLevel);
	}
}
