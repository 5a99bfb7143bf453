/*
 * Reads all remaining text and decodes it with SharpJson, parsing numbers as floats.
 */
using System.IO;
using SharpJson;

namespace Spine {
	static public class Json {
		static public object Deserialize (TextReader text) {
			var decoder = new SharpJson.JsonDecoder();
			decoder.parseNumbersAsFloat = true;
			return decoder.Decode(text.ReadToEnd());
		}
	}
}
