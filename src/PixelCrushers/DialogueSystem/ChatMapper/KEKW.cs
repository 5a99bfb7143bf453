/*
 * Defines the classes XmlSerializer uses to read ChatMapper items, locations, conversations and
 * user variables. The attributes map each public field to an XML attribute or to a wrapped list of
 * child elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PixelCrushers.DialogueSystem.ChatMapper
{
    public class Item
    {
        [XmlAttribute(AttributeName = "ID")]
        public int ID;
        /// <summary>
        /// The list starts empty, so an element with no Fields gives an empty list, not null.
        /// </summary>
        [XmlArray(ElementName = "Fields")]
        [XmlArrayItem(ElementName = "Field", Type = typeof(Field))]
        public List<Field> Fields = new List<Field>();
    }

    public class Location
    {
        [XmlAttribute(AttributeName = "ID")]
        public int ID;
        [XmlArray(ElementName = "Fields")]
        [XmlArrayItem(ElementName = "Field", Type = typeof(Field))]
        public List<Field> Fields = new List<Field>();
    }

    public class Conversation
    {
        [XmlAttribute(AttributeName = "ID")]
        public int ID;
        [XmlArray(ElementName = "Fields")]
        [XmlArrayItem(ElementName = "Field", Type = typeof(Field))]
        public List<Field> Fields = new List<Field>();
        /// <summary>
        /// NodeColor and LockedMode are kept as raw attribute strings and are not parsed here.
        /// </summary>
        [XmlAttribute(AttributeName = "NodeColor")]
        public string NodeColor;
        [XmlArray(ElementName = "DialogEntries")]
        [XmlArrayItem(ElementName = "DialogEntry", Type = typeof(DialogEntry))]
        public List<DialogEntry> DialogEntries = new List<DialogEntry>();
        [XmlAttribute(AttributeName = "LockedMode")]
        public string LockedMode;
    }

    /// <summary>
    /// Unlike the other classes it has no ID attribute, only fields.
    /// </summary>
    public class UserVariable
    {
        [XmlArray(ElementName = "Fields")]
        [XmlArrayItem(ElementName = "Field", Type = typeof(Field))]
        public List<Field> Fields = new List<Field>();
    }
}
