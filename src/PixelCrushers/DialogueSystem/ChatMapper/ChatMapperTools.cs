/*
 * Reads and writes ChatMapper projects as XML through XmlSerializer, loading either from a Unity
 * TextAsset's text or from a file path and saving to a file.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.ChatMapper
{
    public static class ChatMapperTools
    {
        public static ChatMapperProject Load(TextAsset xmlFile)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ChatMapperProject));
            return serializer.Deserialize(XmlReader.Create(new StringReader(xmlFile.text), CreateReaderSettings())) as ChatMapperProject;
        }

        public static ChatMapperProject Load(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ChatMapperProject));
            using (StreamReader reader = new StreamReader(filename))
            {
                return serializer.Deserialize(XmlReader.Create(reader, CreateReaderSettings())) as ChatMapperProject;
            }
        }

        public static void Save(ChatMapperProject chatMapperProject, string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ChatMapperProject));
            // Overwrites any existing file, since append is false, and encodes the text as UTF-16.
            StreamWriter writer = new StreamWriter(filename, false, System.Text.Encoding.Unicode);
            serializer.Serialize(writer, chatMapperProject);
            writer.Close();
        }

        private static XmlReaderSettings CreateReaderSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // With no resolver the reader does not fetch external resources such as DTDs or
            // entities named in the XML; both Load overloads use these settings.
            settings.XmlResolver = null;
            return settings;
        }
    }
}
