/*
 * Collects, per override level, the XML of processed nodes reported by each MonitorAppliedNodes
 * call for a trial run, merging repeated reports at the same level into one document. ToString
 * then joins the stored documents in level order.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Sage.Business.CRE.SetupCentral {
    public class TrialRunInfo : IFileCreationServiceMonitor {
        private Hashtable _overridesByLevel = new Hashtable();
        private ArrayList _overrideLevels = new ArrayList();

        #region IFileCreationServiceMonitor Members
        /// <summary>
        /// Each call rebuilds the level's document as
        /// &lt;{Level}Overrides&gt;&lt;NodesProcessed&gt;, containing the earlier children followed
        /// by the new ones. For example, Static reports of
        /// &lt;NodesProcessed&gt;&lt;A/&gt;&lt;/NodesProcessed&gt; and then &lt;B/&gt; leave
        /// StaticOverrides holding both A and B, in that order.
        /// </summary>
        public void MonitorAppliedNodes(string strXmlNode, XmlNode baseNode, OverrideLevels overrideLevel) {
            XmlDocument doc = new XmlDocument();
            // strXmlNode must be well-formed XML, or LoadXml throws before anything is stored.
            doc.LoadXml(strXmlNode);
            string nodeName = string.Format("{0}Overrides", overrideLevel.ToString());
            StringWriter sw = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(sw);
            xmlWriter.WriteStartElement(nodeName);
            xmlWriter.WriteStartElement("NodesProcessed");
            XmlNode nodesProcessed;
            if (_overridesByLevel.Contains(overrideLevel)) {
                XmlDocument previousDoc = (XmlDocument)_overridesByLevel[overrideLevel];
                if (previousDoc != null) {
                    XmlNode previousNodesProcessed = previousDoc.SelectSingleNode("//NodesProcessed");
                    if (previousNodesProcessed != null) {
                        // WriteRaw copies the stored inner XML unescaped, so the earlier children
                        // keep their markup in the merged result.
                        xmlWriter.WriteRaw(previousNodesProcessed.InnerXml);
                    }
                }
            }

            nodesProcessed = doc.SelectSingleNode("//NodesProcessed");
            if (nodesProcessed != null) {
                xmlWriter.WriteRaw(nodesProcessed.InnerXml);
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.Close();

            // now load by override level
            XmlDocument newDoc = new XmlDocument();
            newDoc.LoadXml(sw.ToString());

            _overridesByLevel[overrideLevel] = newDoc;
            // The list keeps each level once, so ToString emits one block per level no matter how
            // many reports arrived.
            if (!_overrideLevels.Contains(overrideLevel)) {
                _overrideLevels.Add(overrideLevel);
            }
        }
        #endregion

        /// <returns>a dump of the xml of this object suitable for being displayed in a trial run</returns>
        public override string ToString() {
            string result = "";
            if (_overrideLevels.Count > 0) {
                // The sort orders the boxed enum values by their underlying numbers, not by
                // arrival order.
                _overrideLevels.Sort();
                foreach (OverrideLevels level in _overrideLevels) {
                    XmlDocument doc = (XmlDocument) _overridesByLevel[level];
                    if (doc != null) {
                        result += doc.OuterXml;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get all overrides applied at an override level.
        /// </summary>
        /// <param name="overrideLevel">an override level</param>
        /// <returns>The set of overrides applied at that level or null if there were none applied</returns>
        public XmlDocument GetOverridesForLevel(OverrideLevels overrideLevel) {
            // Hashtable returns null for a level that was never reported.
            return (XmlDocument) _overridesByLevel[overrideLevel];
        }
    }
}
