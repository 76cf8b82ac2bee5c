// Stand-in for the platform's shared utilities and general-ledger constants. Custom tokens and the
// customer-facing terms that replace them are read from CustomTokens.xml beside this assembly.
using System.IO;
using System.Xml;

namespace Sage.Business.CRE
{
	public static class GlobalUtilities
	{
		private static XmlDocument _tokens;

		/// <summary>
		/// Replaces each custom token in the text with its customer-facing term.
		/// </summary>
		public static string ReplaceCustomTokens(string text)
		{
			// Read once, as each replaced description calls this.
			if (_tokens == null)
			{
				_tokens = new XmlDocument();
				_tokens.Load(Path.Combine(Path.GetDirectoryName(typeof(GlobalUtilities).Assembly.Location), "CustomTokens.xml"));
			}
			foreach (XmlElement token in _tokens.DocumentElement.ChildNodes)
			{
				text = text.Replace(token.GetAttribute("Name"), token.GetAttribute("Term"));
			}
			return text;
		}
	}
}

namespace Sage.CRE.GeneralLedger.Public
{
	public static class GLServiceConstants
	{
		/// <summary>
		/// The field code of a general-ledger account.
		/// </summary>
		public const int AccountCustomFieldCode = 10;

		/// <summary>
		/// The section code of an account's base section.
		/// </summary>
		public const int AccountBaseCustomSectionCode = 1;
	}
}
