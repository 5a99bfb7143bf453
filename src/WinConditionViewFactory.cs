using UnityEngine;
using Assets.scripts.inGame;

public class WinConditionViewFactory : MonoBehaviour
{
	public string winConditionViewType;
	public GameObject winConditionViewPrefab;

	public string WinConditionViewType { get {return winConditionViewType;} }

	public WinConditionView CreateWinConditionView(WinConditionModel wcModel, Transform parent)
	{
		GameObject instance = NGUITools.AddChild(parent.gameObject, winConditionViewPrefab);
		WinConditionView wcView = instance.GetComponent<WinConditionView>();

		wcView.setWinConditionModel(wcModel);

		//since there is not yet visual handler for target moving or
		//if there is no need in such handler
		//the only way to match the layer
		GameObjectUtils.MoveToLayer(wcView.transform, parent.gameObject.layer);

		return wcView;
	}
}
