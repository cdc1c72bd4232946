using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// Deal with serialization file. Including serialize, deserialize
    /// </summary>
    public class FileSerializeUtil
    {
        /// <summary>
        /// Deserialize a file
        /// </summary>
        /// <param name="inputFile">lml file</param>
        /// <param name="type">object type</param>
        /// <returns></returns>
        public static object Deserialize(string inputFile, Type type)
        {
            // Unknown elements and attributes go to the empty handlers below, so unrecognized
            // content is skipped rather than reported, which lets profiles with extra or retired
            // settings still load.
            XmlSerializer serializer = new XmlSerializer(type);
            serializer.UnknownNode += OnUnknownNode;
            serializer.UnknownAttribute +=OnUnknownAttribute;
            // Throws if the file is missing; malformed XML surfaces as an
            // InvalidOperationException from Deserialize.
            using (FileStream fs = File.OpenRead(inputFile))
            {
                var obj = serializer.Deserialize(fs);
                return obj;
            }
        }

        /// <summary>
        /// Deserialize a string content
        /// </summary>
        /// <param name="content">string content</param>
        /// <param name="type">object type</param>
        /// <returns></returns>
        public static object DeserializeContent(string content, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            serializer.UnknownNode += OnUnknownNode;
            serializer.UnknownAttribute += OnUnknownAttribute;
            // The text is encoded as UTF-8 bytes, so an encoding declaration naming another
            // encoding in the content may conflict with them.
            using (MemoryStream reader = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                var obj = serializer.Deserialize(reader);
                return obj;
            }
        }

        /// <summary>
        /// Serialize an object to a file
        /// </summary>
        /// <param name="obj">object</param>
        /// <param name="outputFile">lml file</param>
        public static void Serialize(object obj, string outputFile)
        {
            // FileMode.Create truncates an existing file; if serialization throws partway, the
            // file is left partly written.
            using (FileStream fs = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
            {
                Serialize(obj, fs);
            }

        }

        /// <summary>
        /// Serialize a server configure object to file stream
        /// </summary>
        /// <param name="inputObject">object</param>
        /// <param name="outputStream">file stream</param>
        private static void Serialize(object inputObject, Stream outputStream)
        {
            XmlSerializer serializer = new XmlSerializer(inputObject.GetType());
            serializer.Serialize(outputStream, inputObject);
        }

        /// <summary>
        /// Serialize object to string without namespace
        /// </summary>
        /// <param name="inputObject"></param>
        /// <returns></returns>
        public static string SerializeWithoutNs(object inputObject)
        {
            // Mapping the empty prefix to the empty namespace stops the default xsi and xsd
            // declarations from being added to the root.
            XmlSerializer serializer = new XmlSerializer(inputObject.GetType());
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // No declaration is written; a StringWriter reports UTF-16, so the Encoding setting
            // would not match one anyway.
            settings.OmitXmlDeclaration = true;
            settings.Encoding = Encoding.UTF8;
            using (StringWriter stringWriter = new StringWriter())
            using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
            {
                serializer.Serialize(xmlWriter, inputObject, ns);
                // Read inside the using block while the XmlWriter is still open; the return is
                // evaluated before the writer is disposed, so any output still buffered in the
                // writer may be absent.
                return stringWriter.ToString();
            }
        }

        private static void OnUnknownAttribute(object sender, XmlAttributeEventArgs e)
        {            
        }

        private static void OnUnknownNode(object sender, XmlNodeEventArgs e)
        {            
        }
    }
}
