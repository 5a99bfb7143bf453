// Stand-in for NGUI: UI2DSprite, a widget showing a Unity sprite.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set
		{
			if (mSprite != value)
			{
				RemoveFromPanel();
				mSprite = value;
				MarkAsChanged();
			}
		}
	}

	public override Texture mainTexture
	{
		get { return mSprite != null ? mSprite.texture : null; }
		set { }
	}
}
