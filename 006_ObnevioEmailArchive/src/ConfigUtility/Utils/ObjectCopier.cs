using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// Reference: http://stackoverflow.com/questions/78536/cloning-objects-in-c-sharp 
    /// </summary>
    class ObjectCopier
    {
        /// <summary>
        /// Perform a deep copy of the object via serialization.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T Clone<T>(T source)
        {
            // The check is on the declared type T, not on the runtime type of source.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "source");
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }
            
            // A deep copy is made by writing the whole object graph to memory and reading it back.
            // Every object in the graph must be serializable.
            var formatter = new BinaryFormatter();
            using (Stream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
