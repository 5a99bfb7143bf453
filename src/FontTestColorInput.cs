/*
 * Treats four sliders as one RGBA color that can be read or set as a whole, and on change tints
 * the optional label with it as a preview.
 */
using UnityEngine;

public class FontTestColorInput : MonoBehaviour
{
	public UISlider redSlider;
	public UISlider greenSlider;
	public UISlider blueSlider;
	public UISlider alphaSlider;

	public UILabel label;

	public Color CurrentColor
	{
		get
		{
			return new Color(redSlider.value, greenSlider.value, blueSlider.value, alphaSlider.value);
		}
		set
		{
			redSlider.value = value.r;
			greenSlider.value = value.g;
			blueSlider.value = value.b;
			alphaSlider.value = value.a;
		}
	}

	public void OnChange()
	{
		if(label != null)
		{
			label.color = CurrentColor;
		}
	}
}
