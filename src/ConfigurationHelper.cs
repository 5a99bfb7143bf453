/*
 * Loads a text asset from Resources at the given path and parses its text as XML, with the
 * document's external resolver disabled.
 */
using System.Xml;
using UnityEngine;

public class ConfigurationHelper {

    public void LoadAppCounfigurationFromResources(string path, RuntimePlatform platform) {
        TextAsset data = (TextAsset)Resources.Load(path);
        XmlDocument _config = new XmlDocument();
        _config.XmlResolver = null;
        _config.LoadXml(data.text);
    }
}
