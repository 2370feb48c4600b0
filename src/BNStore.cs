/*
 * Saves a case to an XML file and loads it back with XmlSerializer. Both directions declare the
 * same extra types, so the variable objects held in tree-node Tags and the tree snapshot classes
 * can be written and read; the two lists must stay identical. Callers run SerializePrepare before
 * Serialize, and after Deserialize they still call the BNClass methods that reattach the layer and
 * reopen the network.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using System.Windows.Forms;

namespace BNClassify
{
    public class BNStore
    {
        public BNStore(){}

        public void Serialize(string filename, BNClass lc)
        {
            // The writer is closed whether or not Serialize throws.
            TextWriter tw = new StreamWriter(filename);
            
            // declare extra types
            Type[] types = { typeof(BNVar), typeof(BNDiscreteVar ), typeof ( BNContinuousVar), typeof( BNAttrPercent), typeof(TreeNodeData), typeof(TreeViewData) };
            XmlSerializer s = new XmlSerializer(typeof(BNClass), types );

            //serialize settings
            try
            {
                s.Serialize(tw, lc);
            }
            finally
            {
                tw.Close();
            }
        }

        public BNClass Deserialize(string filename)
        {
            // declare extra types
            Type[] types = { typeof(BNVar), typeof(BNDiscreteVar), typeof(BNContinuousVar), typeof(BNAttrPercent), typeof(TreeNodeData), typeof(TreeViewData) };
            XmlSerializer s = new XmlSerializer(typeof(BNClass), types );

            //deserialize project
            StreamReader stmreader = new StreamReader(filename);
            string xmlin = stmreader.ReadToEnd();
            stmreader.Close();
            // The text is re-encoded as UTF-8, the encoding the file is written in and declares.
            Encoding enc = System.Text.Encoding.UTF8;
            MemoryStream stmmemory = new MemoryStream(enc.GetBytes(xmlin));
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTD processing is prohibited and no resolver is set, so the reader loads no external
            // entities or documents.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlReader reader = XmlReader.Create(stmmemory, settings);
            // Errors from reading or parsing are not caught here and reach the caller.
            BNClass lc = (BNClass)s.Deserialize(reader);
            return lc;
        }
    }
}
