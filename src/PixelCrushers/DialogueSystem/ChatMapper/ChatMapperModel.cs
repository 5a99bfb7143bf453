/*
 * XmlSerializer mapping for a set of dialogue assets. Assets holds wrapped lists of actors, items,
 * locations, conversations and user variables. Each Actor carries its custom properties as a list
 * of Field records, which pair a title with a value plus hint and type attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PixelCrushers.DialogueSystem.ChatMapper
{

    /// <summary>
    /// Represents an actor in a conversation.
    /// </summary>
    [System.Serializable]
    public class Actor
    {

        /// <summary>
        /// Unique ID of actor, consistent across all sessions.
        /// </summary>
        [XmlAttribute("ID")]
        public int ID;

        /// <summary>
        /// Custom properties of the actor.
        /// </summary>
        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public List<Field> Fields = new List<Field>();
    }

    /// <summary>
    /// Hint and Type serialize as XML attributes, while Title and Value have no mapping attribute
    /// and so serialize as child elements.
    /// </summary>
    public class Field
    {
        [XmlAttribute("Hint")]
        public string Hint;

        [XmlAttribute("Type")]
        public string Type;

        public string Title;

        public string Value;
    }

    [System.Serializable]
    public class Assets
    {
        /// <summary>
        /// Each list is wrapped: XmlArray names the container and XmlArrayItem names each entry,
        /// giving for example &lt;Actors&gt;&lt;Actor ID="1"&gt;…&lt;/Actor&gt;&lt;/Actors&gt;;
        /// every list starts empty rather than null.
        /// </summary>
        [XmlArray("Actors")]
        [XmlArrayItem("Actor")]
        public List<Actor> Actors = new List<Actor>();

        [XmlArray("Items")]
        [XmlArrayItem("Item")]
        public List<Item> Items = new List<Item>();

        [XmlArray("Locations")]
        [XmlArrayItem("Location")]
        public List<Location> Locations = new List<Location>();

        [XmlArray("Conversations")]
        [XmlArrayItem("Conversation")]
        public List<Conversation> Conversations = new List<Conversation>();

        [XmlArray("UserVariables")]
        [XmlArrayItem("UserVariable")]
        public List<UserVariable> UserVariables = new List<UserVariable>();
    }

}
