/*
 * Base for objects placed on the isometric field. Init stores the model that saving uses. Each
 * action method (move, animate, conversation, teleport) ends in OnCompleteAction, which raises
 * ActionComplete and asks the field controller to save the object. Hiding works as a counter: Hide
 * adds one, Show subtracts one, and IsHidden is true while the count is positive, so nested hides
 * need matching shows. Awake may destroy the object, based on whether
 * DialogueFactoriesController.fgID is in focusGroups, before base initialization runs, and OnAwake
 * registers the object with IsoFieldController.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using IsoTools;
using Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
	public abstract class IsoFieldObject : IsoIdleObject
	{
		/// <summary>
		/// Steady ignores focusGroups; disableInChosen destroys the object when fgID is listed;
		/// enableInChosen destroys it when fgID is not listed.
		/// </summary>
		private enum FgBehaviour
		{
			steady,
			disableInChosen,
			enableInChosen
		}

		public string Name;

		[SerializeField]
		private FgBehaviour fgBehaviour;

		[SerializeField]
		private List<int> focusGroups = new List<int>();

		public Transform barkBlobPos;

		public Transform buildingObjectPos;

		public Transform focusTransform;

		/// <summary>
		/// Hide nesting count: after Hide, Hide, Show it is 1, so IsHidden is still true.
		/// </summary>
		protected int hidden;

		public IsoModel Model { get; private set; }

		public Transform BarkBlobPos
		{
			get
			{
				if (barkBlobPos == null)
				{
					return base.transform;
				}
				return barkBlobPos;
			}
		}

		public Transform FocusTransform
		{
			get
			{
				if (focusTransform == null)
				{
					return base.transform;
				}
				return focusTransform;
			}
		}

		public virtual bool OccupyTiles
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Prefers the iso object's own XY; without one it converts the transform's screen position
		/// through IsoWorld, and returns zero when there is no world.
		/// </summary>
		public Vector2 IsoPosition
		{
			get
			{
				if (isoObject != null)
				{
					return isoObject.positionXY;
				}
				if (IsoWorld.Instance != null)
				{
					return IsoWorld.Instance.ScreenToIso(base.transform.position);
				}
				return Vector2.zero;
			}
		}

		public List<IsoFieldObject> DependsObjects;

		public bool IsHidden
		{
			get
			{
				return hidden > 0;
			}
		}

		public event Action<IsoFieldObject> ActionComplete;

		public virtual void Init(IsoModel model)
		{
			Model = model;
		}

		/// <summary>
		/// With no model or user data it logs and returns an empty list; otherwise it turns the
		/// JSON text from GetSaveData into at most one modification.
		/// </summary>
		public virtual List<UDModification> CreateSaveModifications()
		{
			List<UDModification> list = new List<UDModification>();
			if (Model == null || Model.UserData == null)
			{
				Debug.LogError("model or ud is null :: " + Name);
				return list;
			}
			UDModification uDModification = (Model.UserData as IsoModelUserData).CreateModification(GetSaveData().ToString());
			if (uDModification != null)
			{
				list.Add(uDModification);
			}
			return list;
		}

		public virtual JSONNode GetSaveData()
		{
			return new JSONClass();
		}

		/// <summary>
		/// Tweens the iso GameObject to the screen point of tile (dstX, dstY) at its current Z over
		/// time seconds, and reports completion when the tween ends.
		/// </summary>
		public virtual void DoActionMove(int dstX, int dstY, string specialBool, float time = 2f, float? finalDirection = default(float?))
		{
			Vector2 vector = isoObject.isoWorld.IsoToScreen(new Vector3(dstX, dstY, isoObject.positionZ));
			LeanTween.move(isoObject.gameObject, vector, time).setOnComplete((Action)OnCompleteAction);
		}

		/// <summary>
		/// The base version plays nothing and reports completion at once.
		/// </summary>
		public virtual void DoActionAnimate(string triggerName)
		{
			OnCompleteAction();
		}

		/// <summary>
		/// Completion is reported right after the conversation starts, not when it ends; this
		/// transform is both actor and conversant.
		/// </summary>
		public void DoActionStartConversation(string conversationName)
		{
			DialogueManager.StartConversation(conversationName, base.transform, base.transform);
			OnCompleteAction();
		}

		/// <summary>
		/// Keeps the current Z and reports completion at once, with no tween.
		/// </summary>
		public virtual void DoActionTeleportOnTile(int x, int y, float? directionAngle = default(float?))
		{
			isoObject.position = new Vector3(x, y, isoObject.position.z);
			OnCompleteAction();
		}

		public virtual void Show(bool withAnim = true)
		{
			hidden--;
		}

		public virtual void Hide()
		{
			hidden++;
		}

		/// <summary>
		/// Adds one to the hide count of each non-null dependent; null entries are logged and
		/// skipped.
		/// </summary>
		public virtual void HideDependsObjects()
		{
			foreach (IsoFieldObject dependsObject in DependsObjects)
			{
				if (dependsObject == null)
				{
					DebugConsole.Log("Dependable object is null: " + Name, LogType.Warning);
				}
				else
				{
					dependsObject.Hide();
				}
			}
		}

		/// <summary>
		/// Counterpart of HideDependsObjects; calling the two as a pair returns each dependent's
		/// count to where it was.
		/// </summary>
		public virtual void ShowDependsObjects()
		{
			foreach (IsoFieldObject dependsObject in DependsObjects)
			{
				if (dependsObject == null)
				{
					DebugConsole.Log("Dependable object is null: " + Name, LogType.Error);
				}
				else
				{
					dependsObject.Show();
				}
			}
		}

		public virtual void Walk()
		{
		}

		public virtual void ActionsComplete()
		{
		}

		public virtual void Bark()
		{
		}

		public virtual void CancelAction(Action onCancel)
		{
		}

		public virtual void SetUpActions(Queue<JSONNode> queue)
		{
		}

		/// <summary>
		/// Sealed, so the focus-group check always runs first; when it destroys the object it
		/// returns before base.Awake.
		/// </summary>
		protected sealed override void Awake()
		{
			switch (fgBehaviour)
			{
			case FgBehaviour.disableInChosen:
				if (focusGroups.Contains(DialogueFactoriesController.fgID))
				{
					UnityEngine.Object.Destroy(base.gameObject);
					return;
				}
				break;
			case FgBehaviour.enableInChosen:
				if (!focusGroups.Contains(DialogueFactoriesController.fgID))
				{
					UnityEngine.Object.Destroy(base.gameObject);
					return;
				}
				break;
			}
			base.Awake();
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			IsoFieldController.Instance.RegisterIsoObj(this);
		}

		/// <summary>
		/// Handlers run before the save request, so changes they make are part of that save.
		/// </summary>
		protected virtual void OnCompleteAction()
		{
			if (this.ActionComplete != null)
			{
				this.ActionComplete(this);
			}
			BaseIsoFieldObject.isoFieldController.SaveIsoObject(this);
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		/// <summary>
		/// Editor validation copies Name onto the GameObject name, so the hierarchy shows the same
		/// string.
		/// </summary>
		public virtual void OnValidate()
		{
			if (Name != base.name)
			{
				base.name = Name;
			}
		}
	}
}
