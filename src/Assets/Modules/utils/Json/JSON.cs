/*
 * Parsing runs through a private Reader that holds the text and a cursor. ReadValue looks at the
 * first character and hands off to the object, array, quoted-string or bare-word reader, and
 * objects and arrays call ReadValue again for each nested value. Each Reader error is a
 * FormatException built by Error, and Parse turns that into null. Parse also returns null when
 * anything other than whitespace follows the value. IsNull inspects one key of an already built
 * node.
 */
using System;
using System.Globalization;
using System.Text;

namespace Assets.modules.utils.Json
{
    /// <summary>
    /// Reads JSON text into nodes. Besides standard JSON it takes single-quoted strings, unquoted
    /// keys and words, and a trailing comma, so hand-written data and plain words stored as text
    /// still load: a bare word is a string, true/false/null and numbers keep their kind.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// The node of the value the text holds; null for null or blank text, and for text that is
        /// not JSON (an unclosed string, object or array, or text after the value).
        /// </summary>
        public static JSONNode Parse(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            Reader reader = new Reader(json);
            reader.SkipWhitespace();
            // Text of whitespace only, such as "  ", gives null here instead of a parse error.
            if (reader.AtEnd)
                return null;
            JSONNode result;
            try
            {
                result = reader.ReadValue();
            }
            catch (FormatException)
            {
                // Reader failures all come through Error as FormatException, so malformed input
                // ends here as null rather than an exception.
                return null;
            }
            reader.SkipWhitespace();
            // For "[1] x" the array reads fine but the cursor stops at 'x', so the result is
            // dropped.
            return reader.AtEnd ? result : null;
        }

        /// <summary>
        /// True when node is null or missing, or has no such key, or holds JSON null there.
        /// </summary>
        public static bool IsNull(JSONNode node, string key)
        {
            if (node == null)
                return true;
            JSONNode child = node[key];
            if (child == null)
                return true;
            // Only a JSONData whose IsJsonNull is set counts as null; an object or array stored
            // under the key does not.
            JSONData data = child as JSONData;
            return data != null && data.IsJsonNull;
        }

        /// <summary>
        /// Each Read method starts with pos on the first character of its token and leaves pos just
        /// past the token.
        /// </summary>
        private class Reader
        {
            private readonly string text;
            private int pos;

            public Reader(string text)
            {
                this.text = text;
            }

            public bool AtEnd
            {
                get { return pos >= text.Length; }
            }

            /// <summary>
            /// Error returns the exception instead of throwing it, so callers write "throw
            /// Error(...)". The message includes the offset, as in "value expected at 3".
            /// </summary>
            public Exception Error(string message)
            {
                return new FormatException(string.Format("JSON Parse: {0} at {1}", message, pos));
            }

            public void SkipWhitespace()
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                    pos++;
            }

            public JSONNode ReadValue()
            {
                SkipWhitespace();
                if (AtEnd)
                    throw Error("value expected");
                // Anything other than '{', '[' or a quote goes to ReadWord, including digits, '-'
                // and bare words.
                char c = text[pos];
                if (c == '{')
                    return ReadObject();
                if (c == '[')
                    return ReadArray();
                if (c == '"' || c == '\'')
                    return new JSONData(ReadQuoted());
                return ReadWord();
            }

            private JSONClass ReadObject()
            {
                JSONClass result = new JSONClass();
                pos++;
                while (true)
                {
                    SkipWhitespace();
                    if (AtEnd)
                        throw Error("unclosed object");
                    // The check for '}' comes before a key is read, so both "{}" and a trailing
                    // comma as in "{a:1,}" close the object here.
                    if (text[pos] == '}')
                    {
                        pos++;
                        return result;
                    }
                    string key;
                    // A bare key is read up to ':' and trimmed, so "{ name : 1}" gives the key
                    // "name".
                    if (text[pos] == '"' || text[pos] == '\'')
                        key = ReadQuoted();
                    else
                        key = ReadBare();
                    SkipWhitespace();
                    if (AtEnd || text[pos] != ':')
                        throw Error("':' expected after key \"" + key + "\"");
                    pos++;
                    // JSONClass.Add replaces the value of a key already present, so a repeated key
                    // keeps its first position and its last value. An empty key is replaced there
                    // by a new GUID.
                    result.Add(key, ReadValue());
                    SkipWhitespace();
                    if (AtEnd)
                        throw Error("unclosed object");
                    if (text[pos] == ',')
                        pos++;
                    else if (text[pos] != '}')
                        throw Error("',' or '}' expected");
                }
            }

            private JSONArray ReadArray()
            {
                JSONArray result = new JSONArray();
                pos++;
                while (true)
                {
                    SkipWhitespace();
                    if (AtEnd)
                        throw Error("unclosed array");
                    if (text[pos] == ']')
                    {
                        pos++;
                        return result;
                    }
                    result.Add(ReadValue());
                    SkipWhitespace();
                    if (AtEnd)
                        throw Error("unclosed array");
                    if (text[pos] == ',')
                        pos++;
                    else if (text[pos] != ']')
                        throw Error("',' or ']' expected");
                }
            }

            private string ReadQuoted()
            {
                // The opening quote decides the closing one. This means 'say "hi"' needs no
                // escapes, and an apostrophe inside a double-quoted string needs none either.
                char quote = text[pos];
                pos++;
                StringBuilder builder = new StringBuilder();
                while (true)
                {
                    if (AtEnd)
                        throw Error("unclosed string");
                    char c = text[pos++];
                    if (c == quote)
                        return builder.ToString();
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    // A backslash as the last character of the text counts as an unclosed string.
                    if (AtEnd)
                        throw Error("unclosed string");
                    char e = text[pos++];
                    switch (e)
                    {
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'u':
                            int code;
                            if (pos + 4 > text.Length
                                || !int.TryParse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                                throw Error("bad \\u escape");
                            builder.Append((char)code);
                            pos += 4;
                            break;
                        // Any other escaped character is kept as it is, so \" \' \\ and \/ give
                        // the character itself.
                        default: builder.Append(e); break;
                    }
                }
            }

            /// <summary>
            /// Text up to the next ',', ':', '}' or ']', trimmed.
            /// </summary>
            private string ReadBare()
            {
                int start = pos;
                // Only these four characters stop a bare word, so spaces and quotes inside it stay
                // part of it. For example, "{a: hello world}" gives the value "hello world".
                while (pos < text.Length && text[pos] != ',' && text[pos] != ':' && text[pos] != '}' && text[pos] != ']')
                    pos++;
                return text.Substring(start, pos - start).Trim();
            }

            private JSONData ReadWord()
            {
                string word = ReadBare();
                // An empty word, as in "[1,,2]" or "{a:}", is an error.
                if (word.Length == 0)
                    throw Error("value expected");
                if (word == "true" || word == "false")
                    return new JSONData(word, JSONData.Kind.Bool);
                if (word == "null")
                    return new JSONData(word, JSONData.Kind.Null);
                double number;
                // A number keeps its original text, with only its kind set. For example, "1e3"
                // stays "1e3". "0x10" does not parse under NumberStyles.Float, so it becomes a
                // string.
                if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return new JSONData(word, JSONData.Kind.Number);
                // Any other word, such as hello, becomes a string node.
                return new JSONData(word);
            }
        }
    }
}
