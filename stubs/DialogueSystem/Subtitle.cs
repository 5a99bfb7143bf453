// Stand-in for the Dialogue System: Subtitle (one line with its speaker, listener, text and
// sequence), CharacterInfo (a participant) and FormattedText (dialogue text with its markup parsed).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class CharacterInfo
    {
        public int id;
        public string nameInDatabase;
        public string Name;
        public CharacterType characterType;
        public Transform transform;

        public CharacterInfo(int id, string nameInDatabase, string displayName, Transform transform, CharacterType characterType)
        {
            this.id = id;
            this.nameInDatabase = nameInDatabase;
            this.Name = string.IsNullOrEmpty(displayName) ? nameInDatabase : displayName;
            this.transform = transform;
            this.characterType = characterType;
        }

        public bool IsPlayer { get { return characterType == CharacterType.PC; } }

        public bool IsNPC { get { return characterType == CharacterType.NPC; } }
    }

    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public DialogueEntry dialogueEntry;

        /// <summary>
        /// ActorName_ConversationID_EntryID, e.g. "captain_3_12".
        /// </summary>
        public string entrytag;

        public Subtitle(CharacterInfo speakerInfo, CharacterInfo listenerInfo, FormattedText formattedText, string sequence, DialogueEntry dialogueEntry)
        {
            this.speakerInfo = speakerInfo;
            this.listenerInfo = listenerInfo;
            this.formattedText = formattedText ?? new FormattedText(string.Empty);
            this.sequence = sequence;
            this.dialogueEntry = dialogueEntry;
            if (dialogueEntry != null)
            {
                entrytag = DialogueLua.StringToTableIndex(string.Format("{0}_{1}_{2}", (speakerInfo != null) ? speakerInfo.nameInDatabase : string.Empty, dialogueEntry.conversationID, dialogueEntry.id));
            }
        }

        public bool IsTalkingWithPlayer { get { return listenerInfo != null && listenerInfo.IsPlayer; } }

        public bool IsTalkingWithNPC
        {
            get { return listenerInfo != null && listenerInfo.IsNPC && (speakerInfo == null || listenerInfo.id != speakerInfo.id); }
        }

        public string debugEntryInfo
        {
            get
            {
                if (dialogueEntry == null) return "no entry";
                return string.Format("conversation {0} entry {1} '{2}': '{3}'", dialogueEntry.conversationID, dialogueEntry.id, dialogueEntry.Title, formattedText.text);
            }
        }
    }

    public class FormattedText
    {
        public string text;
        public Emphasis[] emphases;

        /// <summary>
        /// [f] in the text: show the response menu even for a single response.
        /// </summary>
        public bool forceMenu;

        public FormattedText(string text, Emphasis[] emphases = null, bool forceMenu = false)
        {
            this.text = text ?? string.Empty;
            this.emphases = emphases ?? new Emphasis[0];
            this.forceMenu = forceMenu;
        }

        /// <summary>
        /// Replaces [var=name] by the Lua variable and [lua(code)] by the code's value, removes [f],
        /// and turns [em1]..[/em1] (to em4) into emphases coloured by the database's settings.
        /// </summary>
        public static FormattedText Parse(string rawText, EmphasisSetting[] emphasisSettings)
        {
            // Only [var=], [lua()], [f] and [em1] to [em4] are handled here. Other markup that the
            // real FormattedText reads, such as [pic=n], [position=n], [nosubtitle] or [auto],
            // stays in the text unchanged.
            var text = rawText ?? string.Empty;
            text = ReplaceTags(text, "[var=", "]", name => DialogueLua.GetVariable(name).AsString);
            text = ReplaceTags(text, "[lua(", ")]", code => Lua.Run("return " + code).AsString);
            bool forceMenu = text.Contains("[f]");
            text = text.Replace("[f]", string.Empty);
            var emphases = new List<Emphasis>();
            var result = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                int level;
                if (IsEmTag(text, i, out level))
                {
                    int close = text.IndexOf("[/em" + level + "]", i, System.StringComparison.Ordinal);
                    if (close >= 0)
                    {
                        var inner = text.Substring(i + 5, close - i - 5);
                        var setting = (emphasisSettings != null && level - 1 < emphasisSettings.Length) ? emphasisSettings[level - 1] : null;
                        if (setting != null)
                        {
                            emphases.Add(new Emphasis(result.Length, inner.Length, setting.color, setting.bold, setting.italic, setting.underline));
                        }
                        result.Append(inner);
                        i = close + 6;
                        continue;
                    }
                }
                result.Append(text[i]);
                i++;
            }
            return new FormattedText(result.ToString(), emphases.ToArray(), forceMenu);
        }

        private static bool IsEmTag(string text, int index, out int level)
        {
            level = 0;
            const string prefix = "[em";
            if (index + prefix.Length + 2 > text.Length || string.CompareOrdinal(text, index, prefix, 0, prefix.Length) != 0) return false;
            var digit = text[index + prefix.Length];
            if (digit < '1' || digit > '4' || text[index + prefix.Length + 1] != ']') return false;
            level = digit - '0';
            return true;
        }

        private static string ReplaceTags(string text, string open, string close, System.Func<string, string> evaluate)
        {
            int start = text.IndexOf(open, System.StringComparison.Ordinal);
            while (start >= 0)
            {
                int end = text.IndexOf(close, start + open.Length, System.StringComparison.Ordinal);
                if (end < 0) break;
                var value = evaluate(text.Substring(start + open.Length, end - start - open.Length)) ?? string.Empty;
                text = text.Substring(0, start) + value + text.Substring(end + close.Length);
                start = text.IndexOf(open, start + value.Length, System.StringComparison.Ordinal);
            }
            return text;
        }
    }
}
