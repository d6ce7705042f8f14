/*
 * Converts objects to and from strings in two formats: BinaryFormatter output wrapped in Base64,
 * and XML through XmlSerializer. The readers that parse XML strings share one settings method, and
 * the remaining members are thin Base64 and reader helpers.
 */
using System.Text;
using System.IO;
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MivoNor.Utils
{
    public static class SerializationHelper
    {
        public static string Serialize(object value)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                bFormatter.Serialize(stream, value);
                // Rewinds before copying so Read starts at the first byte. The bytes are then
                // Base64-encoded so the result is plain text.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                Byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                stream.Close();
                return System.Convert.ToBase64String(bytes);
            }
        }

        public static string SerializeToXml<T>(T value)
        {
            // A null value gives an empty string rather than an empty XML document.
            if (value == null) return string.Empty;

            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

            StringWriter stringWriter = new System.IO.StringWriter();
            // Registering only the empty prefix keeps the serializer from adding its default xsi
            // and xsd namespace declarations to the root element.
            var ns = new System.Xml.Serialization.XmlSerializerNamespaces();
            //Add an empty namespace and empty value
            ns.Add("", "");

            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stringWriter))
            {
                serializer.Serialize(writer, value, ns);
                return stringWriter.ToString();
            }
        }

        public static T DeSerialize<T>(string value)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // Expects text produced by Serialize. Malformed Base64 makes FromBase64String throw,
            // and the cast throws if the stored object isn't a T.
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Convert.FromBase64String(value)))
            {
                T result = (T)bFormatter.Deserialize(stream);
                stream.Close();
                return result;
            }
        }

        public static T XmlDeSerialize<T>(string xmlStr)
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            return (T)s.Deserialize(XmlReader.Create(new StringReader(xmlStr), SafeReaderSettings()));
        }

        public static string SerializeToBase64(byte[] input)
        {
            return Convert.ToBase64String(input);
        }

        public static byte[] DeserializeFromBase64(string input)
        {
            return Convert.FromBase64String(input);
        }

        public static System.Xml.XmlReader SerializeToXmlReader(this object requestObject)
        {
            // Uses the object's runtime type. The reader it returns reads an in-memory stream
            // rewound to the start, and it is built without the settings below.
            XmlSerializer requestSerializer = new XmlSerializer(requestObject.GetType());
            BufferedStream stream = new BufferedStream(new MemoryStream());
            requestSerializer.Serialize(stream, requestObject);
            stream.Position = 0;
            return XmlReader.Create(stream);
        }
        public static T DeserializeToObject<T>(this string xml)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            StringReader stringReader = new StringReader(xml);
            return (T)ser.Deserialize(XmlReader.Create(stringReader, SafeReaderSettings()));
        }

        private static XmlReaderSettings SafeReaderSettings()
        {
            // DTDs are skipped instead of processed, and the null resolver means no external
            // entities or documents are loaded while reading.
            return new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        }
    }
}
