/*
 * Plays the fish's eating animation while collected blocks fly toward it. Once the in-game cycle
 * is loaded, it subscribes to the first block-collection win condition and points that condition's
 * fly destination at destinationPoint, or at this object if none is set. Each applied block sets
 * an eating window from its flying time plus a delay. Update switches the animator's "eating" bool
 * as Time.time enters or leaves that window. Subscriptions are removed when the cycle finishes.
 */
using UnityEngine;
using Assets.scripts.Controllers;
using Assets.scripts.JewelBay.Controllers;
using Assets.scripts.inGame.InGameCycleController;

namespace Assets.scripts.JewelBay.inGame.Bonus
{
	public class FishBehaviour : AssetLoader
	{
		[SerializeField]
		private float eatingDuration;

		[Header("Position")]
		[SerializeField]
		private GameObject destinationPoint;


		[Header("Sounds")]
		[SerializeField]
		private Assets.scripts.Sounds.SoundEvent soundEvent;


		[Header("Animator")]
		[SerializeField]
		private Animator animator;

		#region Private fields

		[Header("Timings")]
		[SerializeField]
		private float additionalEatingDelay = 0.3f;

		private WinConditionGetSomeBlock blockWinCondition;
		private bool isEating;
		private float stopEatingTime;
		private float startEatingTime;

		#endregion

		[Header("Bezier")]
		private Vector3 bezierCPK1 = new Vector3(0.7f, 0.2f, 1f);
		private Vector3 bezierCPK2 = new Vector3(0.2f, 0.7f, 1f);

		#region Properties
		AbstractInGameCycleController inGameCircleController
		{
			get { return (ShuffleInGameCycleController)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent (typeof(ShuffleInGameCycleController)); }
		}

		#endregion

		#region MonoBehaviour methods
		/// <summary>
		/// Raises the start event.
		/// </summary>
		protected virtual void Start()
		{
			// The state-change event will not report a state already reached, so the loaded case
			// is handled directly here.
			if (inGameCircleController.CurrentInGameState == AbstractInGameCycleController.InGameState.loaded)
			{
				OnInGameCycleStateChanged(AbstractInGameCycleController.InGameState.loaded, AbstractInGameCycleController.InGameState.loaded);
			}
			else
			{
				inGameCircleController.CurrentInGameStateChangeEventHandler += OnInGameCycleStateChanged;
			}

			// These control points are set on a shared animation instance, so they affect the
			// flight path of every block it animates.
			var animation = FlyingToTargetTimeAnimation.GetInstance();
			animation.BezierCPK1 = bezierCPK1;
			animation.BezierCPK2 = bezierCPK2;
		}

		private void OnInGameCycleStateChanged(AbstractInGameCycleController.InGameState reviousState, AbstractInGameCycleController.InGameState currentState)
		{
			if(currentState == AbstractInGameCycleController.InGameState.loaded || 
			   (currentState == AbstractInGameCycleController.InGameState.resumed && reviousState == AbstractInGameCycleController.InGameState.started))
			{
				AddSubscriptionToTargets();
			}
			else if(currentState == AbstractInGameCycleController.InGameState.finished)
			{
				inGameCircleController.CurrentInGameStateChangeEventHandler -= OnInGameCycleStateChanged;
				if (blockWinCondition != null)
				{
					blockWinCondition.WinConditionBlockApplyed -= OnWinConditionUpdated;
				}
			}
		}

		private void AddSubscriptionToTargets()
		{
			foreach (var cond in inGameCircleController.CurrentWinConditions)
			{
				var blockWC = cond as WinConditionGetSomeBlock;
				if (blockWC != null)
				{
					blockWC.WinConditionBlockApplyed += OnWinConditionUpdated;
					// Blocks of this condition fly to this point, and GetFlyingTime measures from
					// each block's position.
					blockWC.BlockFlyDestination = destinationPoint == null ? gameObject.transform : destinationPoint.transform;
					blockWinCondition = blockWC;
					// Only the first matching condition is used.
					break;
				}
			}
		}

		private void OnWinConditionUpdated(Block block)
		{
			// Once a game result is known, later blocks no longer extend eating.
			if(inGameCircleController.CurrentGameResult != AbstractInGameCycleController.GameResult.unknown)
			{
				return;
			}

			var animation = FlyingToTargetTimeAnimation.GetInstance();
			var flyingTime = animation.GetFlyingTime(block.transform.position) + additionalEatingDelay;

			// The start moves only when idle and past the previous start. With flyingTime 0.8 at
			// time 10, eating starts at 10.8. Later blocks in flight keep that earlier start.
			if (!isEating && (Time.time > startEatingTime))
			{
				startEatingTime = Time.time + flyingTime;
			}

			// Every block pushes the end to its own arrival plus eatingDuration, so closely spaced
			// blocks merge into one window.
			stopEatingTime = Time.time + flyingTime + eatingDuration;
		}

		protected void Update()
		{			
			if (isEating)
			{
				if (!IsEatingTime())
				{
					animator.SetBool("eating", false);
					isEating = false;
				}
			}
			else
			{
				if (IsEatingTime())
				{
					animator.SetBool("eating", true);
					isEating = true;
				}
			}
		}

		private bool IsEatingTime()
		{
			var time = Time.time;
			// Both bounds are exclusive. With the initial zero times, the window is empty until
			// the first block arrives.
			return startEatingTime < time && time < stopEatingTime;
		}

		private void StopEating()
		{
			if (soundEvent != null) soundEvent.Play(null);
		}


		#endregion
	}
}
