/*
 * Flies a star from the top panel's star counter to a quest log entry. StartAnimation spawns the
 * star prefab at the panel's star position, plays the start sound and pulse trigger, then tweens
 * the star through four points with LeanTween, ignoring time scale. When the tween completes,
 * TweenComplete plays the end sound and hands FinishAnimation to the quest template's button
 * animation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using PixelCrushers.DialogueSystem;
using Assets.scripts.Sounds;
using Assets.scripts.JewelBay.lobby.Map;

public class StarFlyQuestLogAnimation : QuestLogAnimation
{
	[SerializeField]
	private GameObject starFlyPrefab;

	[SerializeField]
	[Header("Время на анимашку")]
	private float tweenTime = 1.3f;

	private string animationTrigger = "Doit";

	[SerializeField]
	private string buttonAnimTrigger = "QT_DOit";

	[SerializeField]
	[Header("Кривые")]
	private AnimationCurve curve;

	[Header("Звуки анимации")]
	[SerializeField]
	private SoundEvent startFlySound;
	[SerializeField]
	private SoundEvent endFlySound;

	[SerializeField]
	[Header("Точки полета звезды")]
	private Transform handlePoint1;
	[SerializeField]
	private Transform handlePoint2;

	private NGUIQuestTemplateExtended questTemplate;
	private GameObject star;

	public override void StartAnimation(GameObject additionalObject)
	{
		base.StartAnimation(additionalObject);
		// The `as` cast yields null unless the provided LobbyTopPanelController is a
		// CatsLobbyTopPanelController.
		CatsLobbyTopPanelController topPanel = 
			Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(LobbyTopPanelController)) as CatsLobbyTopPanelController;
		star = NGUITools.AddChild(gameObject, starFlyPrefab);
		star.transform.position = topPanel.stars.position;
		star.SetActive(true);

		if(startFlySound != null){
			startFlySound.Play();
		}

		// Анимация пульсирования
		Animator animator = star.GetComponent<Animator> ();
		// Kept in a field because TweenComplete needs it later. A second StartAnimation call
		// overwrites this field and star.
		questTemplate = additionalObject.GetComponent<NGUIQuestTemplateExtended> ();
		if (animator != null)
			animator.SetTrigger(animationTrigger);

		// Анимация перемещения
		Vector3[] pointsWay = {  star.transform.position, handlePoint1.position, handlePoint2.position,
			questTemplate.StarObject.transform.position };
		LeanTween.move(star, pointsWay, tweenTime).setEase(curve).setIgnoreTimeScale(true).setOnComplete(TweenComplete);
	}

	private void TweenComplete(){
		if(endFlySound != null){
			endFlySound.Play();
		}
		// FinishAnimation is passed to the template as its callback.
		questTemplate.ApplayButtonAnim(FinishAnimation);
	}
}
