/*
 * Shakes the main camera with LeanTween when a finished damage chain is long enough. It hooks the
 * input controller's open event, and through that event attaches to the finish and destroy events
 * of each new damaging controller.
 */
using System;
using Assets.Scripts.inGame.InputController;
using Assets.scripts.inGame.blockChain;
using UnityEngine;
using Random = UnityEngine.Random;

public class CameraJolting : MonoBehaviour
{
	public FingerLinePlayerGridInputController inputController;

	public AudioSource sound;
	public AnimationCurve joltingProgress;
	/// <summary>
	/// Chains shorter than this produce no shake.
	/// </summary>
	public int minBChainLength = 5;

	public float cameraJoltingTime = 0.03f; // Sec
	public int iterCount = 20;
	public float randomShift = 0.006f;

	void Awake()
	{
		inputController.openBlockChainEventHandler += onOpenBlockChainEvent;
	}

	private void onOpenBlockChainEvent()
	{
		inputController.CellPosDmgController.FinishQueueDamagingEventHandler += onFinishQueueDamagingEvent;
		inputController.CellPosDmgController.DestroyEventHandler += onDestroyQueueDamagingEvent;
	}

	private void onFinishQueueDamagingEvent(CellPositionDamagingController queue)
	{
		cameraJolting(queue.Count);
	}

	private void onDestroyQueueDamagingEvent(CellPositionDamagingController cellPosDmgController)
	{
		cellPosDmgController.FinishQueueDamagingEventHandler += onFinishQueueDamagingEvent;
		cellPosDmgController.DestroyEventHandler += onDestroyQueueDamagingEvent;
	}

	/// <summary>
	/// Queues iterCount linear tweens back to back, each delayed by the time of the ones before it.
	/// Even steps move to a random offset and odd steps return to the start. With the defaults of
	/// 20 × 0.03 s, the shake lasts 0.6 s and, because the last index 19 is odd, ends on the
	/// starting position.
	/// </summary>
	private void cameraJolting(int blockChainLength)
	{
		if (blockChainLength < minBChainLength) return;

		//animation is shaking and come back to current position
		Vector3 curCamPos = Camera.main.transform.position;
		float delay = 0;
		for (int i = 0; i < iterCount; i++)
		{
			if (i % 2 == 1)
			{
				LeanTween.move(Camera.main.gameObject, curCamPos, cameraJoltingTime)
					.setDelay(delay).setEase(LeanTweenType.linear);
			}
			else
			{
				Vector2 random = Random.insideUnitCircle * getRandomShiftOnConcreteIteration(i);
				LeanTween.move(Camera.main.gameObject, curCamPos + (Vector3) random, cameraJoltingTime)
					.setDelay(delay).setEase(LeanTweenType.linear);
			}
			delay += cameraJoltingTime;
		}
		if (sound != null)
		{
			sound.Play();
		}
	}

	private float getRandomShiftOnConcreteIteration(int cIter)
	{
		// The offset radius is the curve value at i / iterCount plus noise within ±randomShift /
		// 2. Example: step 10 of 20 evaluates the curve at 0.5.
		return joltingProgress.Evaluate(cIter/(float) iterCount) + (Random.value * randomShift - randomShift/2);
	}
}
