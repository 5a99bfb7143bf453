/*
 * A serializable list of bundle descriptors for a platform. It provides lazily built sets of the
 * bundles' hashes and full names, and lookups by name alone or by name, hash and crc together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AssetBundlesMap {
    [Serializable]
    public class BundleDescr
    {
        public string bundleName;
        public string hash;
        public string serverUrlPath;
        public string fullName;
        public string crc;
        public int length;
        
        public BundleDescr(string bundleName, string hash, string serverUrlPath, string crc, int length)
        {
            this.bundleName = bundleName;
            this.hash = hash;
            this.serverUrlPath = serverUrlPath;
            // Joins the name and hash, so a name of "ui" with a hash of "abc" gives "ui_abc". The
            // downloader uses the same shape for its file names.
            this.fullName = bundleName + "_" + hash;
            this.crc = crc;
            this.length = length;
        }
    }

    public string platform = string.Empty;
    public List<BundleDescr> bundles = new List<BundleDescr>();

    // DO NOT USE THIS
    // SORTING DATA BY THIS FIELD IS INCORRECT !!!
    private string createdStr = DateTime.Now.ToString();

    /// <summary>
    /// The value round-trips through DateTime's default string form, so anything below whole
    /// seconds is lost on each get or set.
    /// </summary>
    public DateTime created
    {
        get
        {
            return DateTime.Parse(createdStr);
        }
        set
        {
            createdStr = value.ToString();
        }
    }

    public HashSet<Hash128> _hashSet = null;
    private HashSet<string> _fullNameSet;

    /// <summary>
    /// Built from the hash strings on first access and then cached. Bundles added to the list
    /// afterwards are not reflected in the set.
    /// </summary>
    public HashSet<Hash128> HashSet
    {
        get
        {
            if (_hashSet == null)
            {
                _hashSet = new HashSet<Hash128>();
                for (int i = 0; i < bundles.Count; i++)
                {
                    _hashSet.Add(Hash128.Parse(bundles[i].hash));
                }
            }
            return _hashSet;
        }
    }

    /// <summary>
    /// Cached after the first access, like HashSet. Duplicate full names collapse into one entry.
    /// </summary>
    public HashSet<string> FullNamesSet
    {
        get
        {
            if (_fullNameSet == null)
            {
                _fullNameSet = new HashSet<string>();
                for (int i = 0; i < bundles.Count; i++)
                {
                    _fullNameSet.Add(bundles[i].fullName);
                }
            }
            return _fullNameSet;
        }
    }

	/// <summary>
	/// Returns the first descriptor with that bundle name, or null when none matches.
	/// </summary>
	public BundleDescr GetFirst(string name)
	{
		return bundles.Find(b => b.bundleName == name);
	}

	/// <summary>
	/// Needs name, hash and crc all to match; otherwise it returns null.
	/// </summary>
	public BundleDescr GetBundleSource(string name, string hash, string crc)
	{
		var res = bundles.Find(b => b.bundleName == name && b.hash == hash && b.crc == crc);
		return res;
	}
}
