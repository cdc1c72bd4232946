/*
 * Checks an XML file against a schema given as text. It throws when the file breaks the schema,
 * and returns nothing otherwise.
 */
using System.IO;
using System.Xml;

namespace Obnevio.EmailArchive.Utils
{
    internal class ProfileValidationUtil
    {
        public static void ValidateSchema(string file, string schemaContent)
        {
            // Create the XmlReader object  
            // Validate the file.
            XmlReaderSettings settings = new();

            var doc = new XmlDocument();
            // The schema text is parsed and saved to a stream, which XmlSchemaSet.Add reads fully,
            // so the stream can then be disposed.
            doc.LoadXml(schemaContent);
            using (Stream stream = new MemoryStream())
            {
                doc.Save(stream);
                stream.Seek(0, SeekOrigin.Begin);
                XmlTextReader xmlReader = new XmlTextReader(stream);
                settings.Schemas.Add(null, xmlReader);
            }
            settings.ValidationType = ValidationType.Schema;

            // Get the XML content
            var xmlDoc = new XmlDocument();
            // No ValidationEventHandler is attached, so the first schema error throws an
            // XmlSchemaValidationException.
            using (XmlReader xmlReader = XmlReader.Create(file, settings))
            {
                xmlDoc.Load(xmlReader);
            }
        }
    }
}
