// Stand-in for SharpJson's JsonDecoder, the small JSON reader that src/Spine/Json.cs calls: objects come
// back as Dictionary<string, object>, arrays as List<object>, numbers as float (parseNumbersAsFloat) or
// double, and strings, bools and null as themselves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SharpJson
{
	public class JsonDecoder
	{
		public bool parseNumbersAsFloat;

		private string json;
		private int index;

		public object Decode (string text) {
			json = text;
			index = 0;
			object value = ParseValue();
			SkipWhitespace();
			if (index < json.Length) throw Error("Unexpected text after the value");
			return value;
		}

		private Exception Error (string message) {
			return new FormatException(message + " at " + index);
		}

		private void SkipWhitespace () {
			while (index < json.Length && char.IsWhiteSpace(json[index])) index++;
		}

		private char Next () {
			SkipWhitespace();
			if (index >= json.Length) throw Error("Unexpected end of text");
			return json[index];
		}

		private void Expect (char c) {
			if (Next() != c) throw Error("Expected '" + c + "'");
			index++;
		}

		private object ParseValue () {
			char c = Next();
			switch (c) {
			case '{': return ParseObject();
			case '[': return ParseArray();
			case '"': return ParseString();
			}
			if (c == '-' || char.IsDigit(c)) return ParseNumber();
			if (ParseWord("true")) return true;
			if (ParseWord("false")) return false;
			if (ParseWord("null")) return null;
			throw Error("Unexpected character '" + c + "'");
		}

		private bool ParseWord (string word) {
			if (string.CompareOrdinal(json, index, word, 0, word.Length) != 0) return false;
			index += word.Length;
			return true;
		}

		private Dictionary<string, object> ParseObject () {
			var result = new Dictionary<string, object>();
			Expect('{');
			if (Next() == '}') {
				index++;
				return result;
			}
			while (true) {
				if (Next() != '"') throw Error("Expected a name");
				string name = ParseString();
				Expect(':');
				result[name] = ParseValue();
				char c = Next();
				index++;
				if (c == '}') return result;
				if (c != ',') throw Error("Expected ',' or '}'");
			}
		}

		private List<object> ParseArray () {
			var result = new List<object>();
			Expect('[');
			if (Next() == ']') {
				index++;
				return result;
			}
			while (true) {
				result.Add(ParseValue());
				char c = Next();
				index++;
				if (c == ']') return result;
				if (c != ',') throw Error("Expected ',' or ']'");
			}
		}

		private string ParseString () {
			Expect('"');
			var builder = new StringBuilder();
			while (true) {
				if (index >= json.Length) throw Error("Unterminated string");
				char c = json[index++];
				if (c == '"') return builder.ToString();
				if (c != '\\') {
					builder.Append(c);
					continue;
				}
				if (index >= json.Length) throw Error("Unterminated string");
				c = json[index++];
				switch (c) {
				case 'b': builder.Append('\b'); break;
				case 'f': builder.Append('\f'); break;
				case 'n': builder.Append('\n'); break;
				case 'r': builder.Append('\r'); break;
				case 't': builder.Append('\t'); break;
				case 'u':
					builder.Append((char)int.Parse(json.Substring(index, 4), NumberStyles.HexNumber));
					index += 4;
					break;
				default: builder.Append(c); break;
				}
			}
		}

		private object ParseNumber () {
			int start = index;
			while (index < json.Length && "+-0123456789.eE".IndexOf(json[index]) >= 0) index++;
			string text = json.Substring(start, index - start);
			if (parseNumbersAsFloat) return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
