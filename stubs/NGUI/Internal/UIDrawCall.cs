// Stand-in for NGUI: UIDrawCall, the batch a panel draws its widgets in. Nothing is drawn here, so
// no widget ever has one; it holds the clipping kinds of a panel and what MaskedUITexture reads.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip,
	}

	public int widgetCount;
	public Texture mainTexture;
}
