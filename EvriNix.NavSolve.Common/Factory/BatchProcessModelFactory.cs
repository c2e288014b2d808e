/*
 * Loads a BatchProcessSettingsDM from an XML file with XmlSerializer, opening it read-only and
 * letting other readers share it.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using EvriNix.NavSolve.Common.DataModel;

namespace EvriNix.NavSolve.Common.Factory
{
    public static class BatchProcessModelFactory
    {
        public static BatchProcessSettingsDM Create(string xmlFile)
        {
            if (File.Exists(xmlFile))
            {
                var ser = new XmlSerializer(typeof(BatchProcessSettingsDM));
                BatchProcessSettingsDM retVal = new BatchProcessSettingsDM();
                using (FileStream fs = File.Open(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    try
                    {
                        retVal = (BatchProcessSettingsDM)ser.Deserialize(fs);
                    }
                    catch (Exception ex)
                    {
                        // Any deserialization error, such as malformed XML or a wrong root
                        // element, is rethrown as a plain Exception that carries only the original
                        // message.
                        throw new Exception($"Error parsing batch process settings file: {ex.Message}");
                    }
                }

                return retVal;
            }
            else
            {
                // A missing file gives ArgumentException before any parsing is tried.
                throw new ArgumentException("Batch process settings file does not exist.");
            }
        }
    }

}
