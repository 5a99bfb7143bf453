/*
 * Overrides UITexture.mainTexture. The getter returns the assigned texture, or else the material's
 * main texture. The setter swaps the texture in place when this widget is alone in its draw call;
 * otherwise it removes the widget from the panel and marks it changed.
 */
using UnityEngine;

public class MaskedUITexture : UITexture
{
    public override Texture mainTexture
    {
        get
        {
			if (mTexture != null) 
				return mTexture;
			else if (mMat != null) 
				return mMat.mainTexture; 
			else
				return null;
        }
        set
        {
			if (mTexture != value)
			{
				if (drawCall != null && drawCall.widgetCount == 1)
				{
					mTexture = value;
					drawCall.mainTexture = value;
					if (mMat == null)
					{
						mTexture = value;					
						drawCall.mainTexture = value;
					}
					else
					{
						mMat.SetTexture("_MainTex", value);
					}
				}
				else
				{
					RemoveFromPanel();
					mTexture = value;
					mPMA = -1;
					MarkAsChanged();
				}
			}
        }
    }	
}
