// Stand-in for NGUI: Localization, the game's strings by key in the chosen language, read from the
// text asset named by localizationFileName (CSV: a KEY column, then one column a language).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	/// <summary>
	/// The text asset the strings are read from (Resources.Load); the Loader sets it at start.
	/// </summary>
	public static string localizationFileName = "Localization";

	const string LanguagePrefsKey = "Language";

	static string mLoadedFile;
	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static string[] mLanguages = new string[0];
	static int mLanguageIndex = -1;
	static string mLanguage;

	/// <summary>
	/// The languages of the file's header, in its order.
	/// </summary>
	public static string[] knownLanguages
	{
		get
		{
			Load();
			return mLanguages;
		}
	}

	/// <summary>
	/// The chosen language: the one saved last time, else the file's first. Setting a language the
	/// file has saves it and localizes the shown UILocalize labels again; another one is ignored.
	/// </summary>
	public static string language
	{
		get
		{
			Load();
			return mLanguage;
		}
		set
		{
			Load();
			int index = System.Array.IndexOf(mLanguages, value);
			if (index < 0 || mLanguage == value) return;
			mLanguage = value;
			mLanguageIndex = index;
			PlayerPrefs.SetString(LanguagePrefsKey, value);
			UILocalize[] shown = Object.FindObjectsOfType<UILocalize>();
			for (int i = 0; i < shown.Length; ++i) shown[i].OnLocalize();
		}
	}

	public static bool Exists(string key)
	{
		Load();
		return key != null && mDictionary.ContainsKey(key);
	}

	/// <summary>
	/// The string of the key in the chosen language; the first language's when that one is empty;
	/// the key itself when the file does not have it.
	/// </summary>
	public static string Get(string key)
	{
		Load();
		if (key == null) return null;
		string[] values;
		if (!mDictionary.TryGetValue(key, out values)) return key;
		string s = mLanguageIndex >= 0 && mLanguageIndex < values.Length ? values[mLanguageIndex] : null;
		if (string.IsNullOrEmpty(s) && values.Length > 0) s = values[0];
		return s ?? key;
	}

	static void Load()
	{
		if (mLoadedFile == localizationFileName) return;
		mLoadedFile = localizationFileName;
		mDictionary = new Dictionary<string, string[]>();
		mLanguages = new string[0];
		mLanguageIndex = -1;
		mLanguage = null;

		TextAsset asset = string.IsNullOrEmpty(localizationFileName) ? null : Resources.Load<TextAsset>(localizationFileName);
		if (asset == null) return;
		List<List<string>> rows = ReadCsv(asset.text);
		if (rows.Count == 0) return;

		List<string> header = rows[0];
		mLanguages = new string[header.Count > 0 ? header.Count - 1 : 0];
		for (int i = 0; i < mLanguages.Length; ++i) mLanguages[i] = header[i + 1].Trim();

		for (int r = 1; r < rows.Count; ++r)
		{
			List<string> row = rows[r];
			if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
			string[] values = new string[mLanguages.Length];
			for (int i = 0; i < values.Length && i + 1 < row.Count; ++i)
				values[i] = row[i + 1].Replace("\\n", "\n");
			mDictionary[row[0]] = values;
		}

		if (mLanguages.Length > 0)
		{
			string saved = PlayerPrefs.GetString(LanguagePrefsKey, mLanguages[0]);
			mLanguageIndex = System.Array.IndexOf(mLanguages, saved);
			if (mLanguageIndex < 0) mLanguageIndex = 0;
			mLanguage = mLanguages[mLanguageIndex];
		}
	}

	// Comma-separated rows; a quoted field may hold commas, line breaks and doubled quotes.
	static List<List<string>> ReadCsv(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		bool fieldStarted = false;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (quoted)
			{
				if (c == '"')
				{
					if (i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append('"');
						++i;
					}
					else quoted = false;
				}
				else field.Append(c);
			}
			else if (c == '"' && field.Length == 0)
			{
				quoted = true;
				fieldStarted = true;
			}
			else if (c == ',')
			{
				row.Add(field.ToString());
				field.Length = 0;
				fieldStarted = true;
			}
			else if (c == '\r' || c == '\n')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
				if (fieldStarted || field.Length > 0 || row.Count > 0)
				{
					row.Add(field.ToString());
					rows.Add(row);
				}
				row = new List<string>();
				field.Length = 0;
				fieldStarted = false;
			}
			else
			{
				field.Append(c);
				fieldStarted = true;
			}
		}
		if (fieldStarted || field.Length > 0 || row.Count > 0)
		{
			row.Add(field.ToString());
			rows.Add(row);
		}
		return rows;
	}
}
