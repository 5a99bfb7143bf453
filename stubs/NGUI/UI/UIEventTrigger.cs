// Stand-in for NGUI: UIEventTrigger, EventDelegate lists run on the hover, press, release and drag
// events of its object.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	/// <summary>
	/// The trigger whose lists are being run.
	/// </summary>
	public static UIEventTrigger current;

	public List<EventDelegate> onHoverOver = new List<EventDelegate>();
	public List<EventDelegate> onHoverOut = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onDragOver = new List<EventDelegate>();
	public List<EventDelegate> onDragOut = new List<EventDelegate>();

	void OnHover(bool isOver)
	{
		Fire(isOver ? onHoverOver : onHoverOut);
	}

	void OnPress(bool pressed)
	{
		Fire(pressed ? onPress : onRelease);
	}

	void OnDragOver(GameObject go)
	{
		Fire(onDragOver);
	}

	void OnDragOut(GameObject go)
	{
		Fire(onDragOut);
	}

	void Fire(List<EventDelegate> list)
	{
		if (current != null) return;
		current = this;
		EventDelegate.Execute(list);
		current = null;
	}
}
