using System;
using System.IO;
using System.Xml.Serialization;

namespace XmlUtilities
{
    public static class XmlFileOperation
    {
        /// <summary>
        /// Writes data as XML. Returns 0 when the file can't be written, 1 when it is written, 2 when
        /// it exists and overwrite is false.
        /// </summary>
        public static int Serialize<T>(T data, string filePath, bool overwrite)
        {
            if (!overwrite && File.Exists(filePath))
            {
                return 2;
            }
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, data);
                }
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads a T from an XML file; null when the file can't be read as T.
        /// </summary>
        public static T Deserialize<T>(string filePath) where T : class
        {
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    return new XmlSerializer(typeof(T)).Deserialize(stream) as T;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
