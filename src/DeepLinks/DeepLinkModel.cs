/*
 * Turns a stored deep link into a parsed path and a query dictionary. Setting FullLink extracts
 * the text after the last slash and decrypts it through the DeepLinksManager's decryptor. It then
 * checks or fills Name with the returned hash, and splits the decrypted text into path and query
 * arguments. Any failing step throws DeepLinkParseException from the setter, so constructing with
 * a bad link throws as well.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using Assets.Modules.utils.singletone;

namespace DeepLinks
{
	[GEModelAttribute("deepLink")]
	public class DeepLinkModel : GEModel
	{
		public const string MODEL_TABLE_NAME = "DeepLinks";
		public const string ENCRYPTED_LINK_MODEL_FIELD_NAME = "link";

		/// <summary>
		/// The path group is everything before the first ? or #, and the query group is what
		/// follows ? up to #. Example: shop/item?id=5&amp;x gives path shop/item and query
		/// id=5&amp;x.
		/// </summary>
		public const string PATH_AND_QUERY_PATTERN = @"(?<path>[^\?#]*)\??(?<query>[^#]*)";
		/// <summary>
		/// The greedy .* stops at the last slash, so group 1 is the final segment up to any ?.
		/// Example: a/b/TOKEN?x gives TOKEN. Text with no slash does not match.
		/// </summary>
		public const string ENCRYPTED_PART_PATTERN = @".*/([^/\?]*)\??";

		private static readonly char[] QUERY_ARGS_SEPARATOR = { '&' };
		private static readonly char[] QUERY_ARG_AND_VALUE_SEPARATOR = { '=' };

		public string encryptedPart;
		public string path;
		public Dictionary<string, string> query;
		
		private string fullLink;

		public DeepLinkModel(int id, string name) : base(id, name)
		{
		}

		public DeepLinkModel(int id, string name, string fullLink) : this(id, name)
		{
			FullLink = fullLink;
		}

		/// <summary>
		/// Properties for storing encrypted path in database
		/// </summary>
		/// <value>The full link.</value>
		[ModelFieldAttribute(ENCRYPTED_LINK_MODEL_FIELD_NAME)]
		public string FullLink
		{
			get
			{
				return this.fullLink;
			}
			set
			{
				// fullLink is stored before parsing, so when parsing throws the new link stays
				// stored and status is not marked Modified.
				if(this.fullLink != value)
				{
					this.fullLink = value;
					this.encryptedPart = GetEncryptedLinkPart(this.fullLink);
					OnEncryptedStringChanged();
					this.status = GEMStatus.Modified;
				}
			}
		}

		private DeepLinkDecryptor Decryptor
		{
			get
			{
				// Looked up anew on every access, through the registered DeepLinksManager.
				DeepLinksManager deepLinksManager = ComponentProvider.GetProviderComponent(typeof(DeepLinksManager)) as DeepLinksManager;
				return deepLinksManager.decryptor;
			}
		}

		/// <summary>
		/// Extract encrypted part of deep link. App needs this to decrypt deep link
		/// </summary>
		/// <returns>The encrypted link part.</returns>
		/// <param name="fullLink">Full link.</param>
		public static string GetEncryptedLinkPart(string fullLink)
		{
			Match match = Regex.Match(fullLink, ENCRYPTED_PART_PATTERN);
			// No match yields null, which OnEncryptedStringChanged rejects with a parse exception.
			if(!match.Success || match.Groups.Count == 0)
				return null;
			return match.Groups [1].Value;
		}

		private void OnEncryptedStringChanged()
		{
			if(string.IsNullOrEmpty(encryptedPart))
				throw new DeepLinkParseException(fullLink, "Failed to parse deeplink");

			// decrypt
			string sha1;
			string decryptedPart = Decryptor.Decrypt(encryptedPart, out sha1);
			if(string.IsNullOrEmpty(decryptedPart) || string.IsNullOrEmpty(sha1))
				throw new DeepLinkParseException(fullLink, "Failed to decrypt deeplink");

			// assign sha1 to model.Name
			// sha1 may mismatch for custom deep links
			if(string.IsNullOrEmpty(Name))
				Name = sha1;
			else if(Name != sha1)
				throw new DeepLinkParseException(fullLink, "Deeplink hash mismatch");

			// actually parse decrypted link into path and query
			ParseDecryptedDeepLink(decryptedPart);
		}

		private void ParseDecryptedDeepLink(string decryptedDeepLink)
		{
			Match match = Regex.Match(decryptedDeepLink, PATH_AND_QUERY_PATTERN);
			if(!match.Success)
				throw new DeepLinkParseException(fullLink, "Failed to parse deeplink");

			string encPath = match.Groups ["path"].Value;
			string encQuery = match.Groups ["query"].Value;
			if(string.IsNullOrEmpty(encPath))
				throw new DeepLinkParseException(fullLink, "Deeplink path is null or empty");

			path = Uri.UnescapeDataString(encPath);
			// RemoveEmptyEntries drops empty pieces such as those from && or a trailing &. An
			// empty query leaves the dictionary empty.
			string[] queryStrings = encQuery.Split(QUERY_ARGS_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
			query = new Dictionary<string, string>(queryStrings.Length);
			
			if(!string.IsNullOrEmpty(encQuery))
			{
				for(int i = 0; i < queryStrings.Length; ++i)
				{
					string[] argsAndValues = queryStrings [i].Split(QUERY_ARG_AND_VALUE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
					// Each piece splits on =: a bare key maps to an empty string, and key=value is
					// unescaped on both sides. A piece like a=b=c throws. Empty parts are removed
					// too, so =v is stored as key v with an empty value. A repeated key keeps its
					// last value.
					switch(argsAndValues.Length)
					{
						case 1:
							query [Uri.UnescapeDataString(argsAndValues [0])] = string.Empty;
							break;
						case 2:
							query [Uri.UnescapeDataString(argsAndValues [0])] = Uri.UnescapeDataString(argsAndValues [1]);
							break;
						default:
							throw new DeepLinkParseException(fullLink, "Failed to parse query args");
					}
				}
			}
		}

	}
}
