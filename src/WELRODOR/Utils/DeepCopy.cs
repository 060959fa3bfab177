using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Clones objects by round-tripping them through BinaryFormatter in memory.
    /// </summary>
    [ComVisible(true)]
    public static class DeepCopy
    {
        /// <summary>
        /// Creates a deep copy of an object using serialization/deserialization.
        /// </summary>
        /// <typeparam name="T">The type of object to clone.</typeparam>
        /// <param name="source">The object.</param>
        /// <returns>The copy of the object.</returns>
        public static T Clone<T>(T source)
        {
            // IsSerializable checks only the static type T, so fields of non-serializable types
            // fail later inside Serialize.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", nameof(source));
            }

            // Don't serialize a null object, simply return the default for that object
            if (Object.ReferenceEquals(source, null))
            {
                // A null source returns default(T) without serializing anything, after the type
                // check has passed.
                return default(T);
            }

            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                // The stream is rewound so deserialization reads from the start of what was just
                // written.
                stream.Seek(0, SeekOrigin.Begin);

                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
