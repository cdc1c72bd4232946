using System;
using System.IO;
using System.Xml.Serialization;

namespace Obnevio.ImportAgent.Library
{
    /// <summary>
    /// Static class whose purpose is to make Serialization and Deserialization of Import Agent objects easy
    /// </summary>
    public class IASerializer
    {
        /// <summary>
        /// Serializes an object into an output stream
        /// </summary>
        /// <param name="inputObj"></param>
        /// <param name="outputStream"></param>
        public static void Serialize(object inputObj, Stream outputStream)
        {
            // The serializer is built from the runtime type, so derived objects serialize with all
            // their own members.
            XmlSerializer serilizer = new XmlSerializer(inputObj.GetType());
            serilizer.Serialize(outputStream, inputObj);
        }

        /// <summary>
        /// Serializes an object into an output file
        /// </summary>
        /// <param name="inputObj"></param>
        /// <param name="outputFile"></param>
        public static void Serialize(object inputObj, string outputFile)
        {
            // LongFile.OpenWrite opens with FileMode.Create, so an existing longer file is truncated
            // and no old bytes are left after the new content.
            using (FileStream outputStream = LongFile.OpenWrite(outputFile))
            {
                Serialize(inputObj, outputStream);
            }
        }

        /// <summary>
        /// Deserializes an input file into an object of the given type
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object Deserialize(string inputFile, Type type)
        {
            // The caller must cast the result to the type passed in here.
            XmlSerializer serializer = new XmlSerializer(type);

            using (FileStream inputStream = LongFile.OpenRead(inputFile))
            {
                return serializer.Deserialize(inputStream);
            }
        }
    }
}
