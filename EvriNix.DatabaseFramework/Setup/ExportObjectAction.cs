using System;
using System.IO;
using System.Xml;

namespace EvriNix.DatabaseFramework.Setup
{
    /// <summary>
    /// Action for exporting a single object in XML
    /// </summary>
    public class ExportObjectAction : IDatabaseSetupAction
    {
        /// <summary>
        /// Path to XML output file
        /// </summary>
        public string OutputFilename { get; set; }

        /// <summary>
        /// Database containing object to be expompted
        /// </summary>
        protected IDatabase Database { get; set; }

        /// <summary>
        /// Table containing row to be exported (eg. birth_market_data)
        /// </summary>
        protected string ExportTable { get; set; }

        /// <summary>
        /// ID of object to be exported in ExportTable
        /// </summary>
        protected int ExportId { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        /// <param name="exportTable"></param>
        /// <param name="exportId"></param>
        /// <param name="outputFilename"></param>
        public ExportObjectAction(IDatabase db, string exportTable, int exportId, string outputFilename)
        {
            Database = db;
            ExportTable = exportTable;
            ExportId = exportId;
            OutputFilename = outputFilename;
        }

        /// <summary>
        /// Performs this action
        /// </summary>
        /// <param name="isUpgrade">Whether to perform as an upgrade (very much system dependent, do not rely on right now)</param>
        /// <returns>Integer indication of success</returns>
        public int Perform(bool isUpgrade)
        {
            // The table name is turned into a type first; an unknown table gives
            // ExportTypeNotFound.
            DbTypeInfo exportType = Database.GetTypeFromTableName(ExportTable);
            if (exportType != null)
            {
                IDatabaseObjectProvider<IDatabaseObject> provider = Database.GetObjectProvider(exportType);
                Serialization.IDatabaseObjectSerializer<IDatabaseObject> exporter = Database.GetSerializer(Serialization.SerializerType.Xml, exportType);
                if (provider != null && exporter != null)
                {
                    IDatabaseObject obj = provider.Get(ExportId);
                    if (obj != null)
                    {
                        System.Xml.Linq.XElement root = exporter.Serialize(obj, false, true) as System.Xml.Linq.XElement;
                        if (root != null)
                        {
                            using (FileStream fs = File.Open(OutputFilename, FileMode.Create, FileAccess.Write, FileShare.Read))
                            {
                                // No XML declaration is written, and the output is indented.
                                XmlWriterSettings xws = new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true };
                                using (XmlWriter xw = XmlWriter.Create(fs, xws))
                                {
                                    root.Save(xw);
                                }
                            }
                        }
                        else
                        {
                            return (int)ExitCode.ExportSerializeFailure;
                        }
                    }
                    else
                    {
                        return (int)ExitCode.ExportFindObjectFailed;
                    }
                }
                else
                {
                    return (int)ExitCode.ExportObjectProviderFetchFailed;
                }
            }
            else
            {
                return (int)ExitCode.ExportTypeNotFound;
            }
            return (int)ExitCode.Success;
        }
    }
}
