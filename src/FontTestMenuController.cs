/*
 * Drives a font test menu that reads font, effect and background colors, the effect style and the
 * effect offset from its controls. It applies them to every UILabel under the test content and to
 * the UI camera background. Awake collects the labels once and seeds the background picker from
 * the camera. SetFontParams applies the settings and then hides the menu to show the result.
 */
using UnityEngine;

public class FontTestMenuController : MonoBehaviour
{
	public GameObject testContent;
	public GameObject showButton;
	public Camera uiCamera;

	public FontTestColorInput fontColor;
	public FontTestColorInput effectColor;
	public FontTestColorInput bgColor;

	public UIToggle effectNone;
	public UIToggle effectShadow;
	public UIToggle effectOutline;
	public UIToggle effectOutline8;

	public UIInput effectX;
	public UIInput effectY;

	//PRIVATE
	private UILabel[] labels;

	//Methods
	void Awake()
	{
		if(testContent != null)
		{
			labels = testContent.GetComponentsInChildren<UILabel>();
		}

		// The alpha is left at Color's default of 1 here.
		bgColor.CurrentColor = new Color(uiCamera.backgroundColor.r, uiCamera.backgroundColor.g, uiCamera.backgroundColor.b);
	}

	public void SetFontParams()
	{
		for(int i = 0; i < labels.Length; i++)
		{
			labels[i].color = fontColor.CurrentColor;
			labels[i].effectColor = effectColor.CurrentColor;				
			// float.Parse throws on empty or non-numeric text, which stops the loop with the
			// earlier labels already changed.
			labels[i].effectDistance = new Vector2(float.Parse(effectX.value), float.Parse(effectY.value));
			labels[i].effectStyle = CurrentEffect;
		}

		uiCamera.backgroundColor = bgColor.CurrentColor;

		SwitchMenu();
	}

	public UILabel.Effect CurrentEffect
	{
		get
		{
			// The toggles are checked in this order, so if several are on, Shadow wins over the
			// outline styles.
			if(effectShadow.value) return UILabel.Effect.Shadow;
			if(effectOutline.value) return UILabel.Effect.Outline;
			if(effectOutline8.value) return UILabel.Effect.Outline8;
			return UILabel.Effect.None;
		}
	}

	public void SwitchMenu()
	{
		// Each object is inverted rather than set, so every call swaps between the menu and the
		// test content.
		testContent.SetActive(!testContent.activeSelf);
		this.gameObject.SetActive(!this.gameObject.activeSelf);
		showButton.SetActive(!showButton.activeSelf);
	}
}
