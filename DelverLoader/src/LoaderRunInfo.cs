/*
 * Reads run settings from an XML file using fixed paths under /root. The run id is parsed as an
 * int and the CI flag as a bool.
 */
using System.Xml;


namespace DelverLoader
{
    public class LoaderRunInfo
    {
        public static RunInfo Load(string path)
        {
            var doc = new XmlDocument();
            // Setting XmlResolver to null stops the document from resolving external DTDs or
            // entities while loading.
            doc.XmlResolver = null;
            doc.Load(path);
            var runFilePath = SelectSingleNodeInnerText(doc, "/root/runfile_path");
            var runFileSheetName = SelectSingleNodeInnerText(doc, "/root/runfile_sheet");
            // A missing node yields null, which int.Parse and bool.Parse reject with an exception.
            var runID = int.Parse(SelectSingleNodeInnerText(doc, "/root/runid"));
            var isCI = bool.Parse(SelectSingleNodeInnerText(doc, "/root/isCI"));

            return new RunInfo
            {
                RunFilePath = runFilePath,
                RunFileSheetName = runFileSheetName,
                RunID = runID,
                IsCI = isCI,
            };
        }

        /// <summary>
        /// Returns null when the path matches no node, instead of throwing.
        /// </summary>
        static string SelectSingleNodeInnerText(XmlDocument doc, string path)
        {
            var node = doc.SelectSingleNode(path);
            if (node == null)
            {
                return null;
            }
            return node.InnerText;
        }
    }
}
