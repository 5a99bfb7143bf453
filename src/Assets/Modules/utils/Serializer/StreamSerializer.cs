/*
 * Converts objects to and from BinaryFormatter bytes, held either in a MemoryStream or as a Base64
 * string. Serialize builds on SerializeToStream, and DeserializeFromBase64 decodes the text into a
 * fresh stream and hands it to DeserializeFromStream.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Assets.modules.utils.Serializer
{
    public class StreamSerializer
    {
        public static MemoryStream SerializeToStream(object o)
        {
            MemoryStream stream = new MemoryStream();
            IFormatter   formatter = new BinaryFormatter();
            formatter.Serialize(stream, o);
			// The stream comes back positioned at the end of the written data, so readers must
			// rewind it, as DeserializeFromStream does.
			return stream;
        }

        public static object DeserializeFromStream(MemoryStream stream)
        {
            IFormatter formatter = new BinaryFormatter();
            stream.Seek(0, SeekOrigin.Begin);
            return formatter.Deserialize(stream);

        }

        public static string Serialize(object dataObject)
        {
            MemoryStream stream = SerializeToStream(dataObject);
            // ToArray copies the whole buffer whatever the current position is.
            byte[] rawBytes = stream.ToArray();
            string base64StringData = System.Convert.ToBase64String(rawBytes);
            return base64StringData;
        }

        public static object DeserializeFromBase64(string base64StringData)
        {
            byte[] rawBytes = System.Convert.FromBase64String(base64StringData);
            return DeserializeFromStream(new MemoryStream(rawBytes));
        }
    }
}
