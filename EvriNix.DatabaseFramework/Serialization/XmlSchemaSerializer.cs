/*
 * Writes a Schema to XML and reads it back with XmlSerializer, to and from either a file path or
 * an existing stream. The path overloads open the file and pass the writer or reader to the stream
 * overloads.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace EvriNix.DatabaseFramework.Serialization
{
    public class XmlSchemaSerializer
    {
        public void Serialize(Schema schema, string filename)
        {
            // FileMode.Create overwrites any existing file, and FileShare.Read lets other readers
            // open it while it is written.
            using (FileStream stream = File.Open(filename, FileMode.Create,
                                                 FileAccess.Write, FileShare.Read))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    Serialize(schema, writer);
                }
            }
        }
        
        public void Serialize(Schema schema, StreamWriter writer)
        {
            // XmlSerializer writes Schema's public members; the stream overload leaves closing the
            // writer to its caller.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Schema));
            xmlSerializer.Serialize(writer, schema);
        }

        public Schema Deserialize(string filename)
        {
            using (FileStream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return Deserialize(reader);
                }
            }
        }

        public Schema Deserialize(StreamReader reader)
        {
            Schema schema = null;
            try
            {
                var xmlSerializer = new XmlSerializer(typeof (Schema));
                schema = (Schema)xmlSerializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                // Any read or parse error reaches the caller as the same exception object.
                throw ex;
            }
            return schema;
        }
    }
}
