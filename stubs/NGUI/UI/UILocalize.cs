// Stand-in for NGUI: UILocalize, sets the text of its label (or the name of its sprite) to the
// localized string of its key, at start and whenever the language changes.
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted = false;

	/// <summary>
	/// Puts the string on the label, or names the sprite with it.
	/// </summary>
	public string value
	{
		set
		{
			if (string.IsNullOrEmpty(value)) return;
			UIWidget w = GetComponent<UIWidget>();
			UILabel lbl = w as UILabel;
			UISprite sp = w as UISprite;
			if (lbl != null) lbl.text = value;
			else if (sp != null) sp.spriteName = value;
		}
	}

	void OnEnable()
	{
		if (mStarted) OnLocalize();
	}

	void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	/// <summary>
	/// Localizes the key again; with no key, the label's own text is taken as the key.
	/// </summary>
	public void OnLocalize()
	{
		if (string.IsNullOrEmpty(key))
		{
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) key = lbl.text;
		}
		if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
	}
}
