/*
 * Checks FileConfiguration against its known file specifications. The list of specifications must
 * be non-empty and include "GLM". An unknown abbreviation must give null, and a known one must
 * give a node whose Abbreviation attribute matches.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using NUnit.Framework;

namespace Sage.Business.CRE.SetupCentral.Tests
{
	/// <summary>
	/// Unit tests for the FileConfiguration class
	/// </summary>
	[TestFixture]
	public class Test_FileConfiguration
	{
		[Test]
		public void Test_FileConfiguration_BasicOperation()
		{
			FileConfiguration fc = new FileConfiguration();

			StringCollection files = fc.FileSpecifications;
			Assert.IsTrue(files.Count > 0);
			Assert.IsTrue(files.Contains("GLM"));
		}

		[Test]
		public void Test_GetFileConfiguration_InvalidFileSpecification()
		{
			FileConfiguration fc = new FileConfiguration();

			Assert.IsNull(fc.GetFileConfiguration("ZZZ"), "Invalid file configuration should return a null reference");
		}

		[Test]
		public void Test_GetFileConfiguration_ValidFileSpecification()
		{
			FileConfiguration fc = new FileConfiguration();

			XmlNode node = fc.GetFileConfiguration("GLM");
			Assert.IsNotNull(node);
			XmlNodeReader reader = new XmlNodeReader(node);
			// MoveToContent moves the reader onto the node's first element, so the indexer on the
			// next line reads that element's Abbreviation attribute.
			reader.MoveToContent();
			Assert.AreEqual("GLM", reader["Abbreviation"]);
		}
	}
}
