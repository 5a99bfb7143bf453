// Stand-in for the Dialogue System: the Chat Mapper XML project (ChatMapperProject) and its
// dialogue entry record (DialogEntry), beside the game's copies of the other records.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PixelCrushers.DialogueSystem.ChatMapper
{
    [XmlRoot("ChatMapperProject")]
    public class ChatMapperProject
    {
        [XmlAttribute("Title")]
        public string Title;

        [XmlAttribute("Version")]
        public string Version;

        [XmlElement("Assets")]
        public Assets Assets = new Assets();
    }

    public class DialogEntry
    {
        [XmlAttribute(AttributeName = "ID")]
        public int ID;

        [XmlArray(ElementName = "Fields")]
        [XmlArrayItem(ElementName = "Field", Type = typeof(Field))]
        public List<Field> Fields = new List<Field>();
    }
}
