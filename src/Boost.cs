/*
 * Base behaviour for a single boost: activate and deactivate flip isActive, run the subclass hook
 * and then raise the matching event, and each call is ignored when the state already matches.
 * Subclasses call onUsing when the boost takes effect. onUsing reports BoostUsingDuration to the
 * cycle controller, raises the using event and starts the effects. breakeSelf and onActionComplete
 * end the use. The skill model is looked up by skillModelName through the provided manager on
 * first access.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityEngine;
using System;

public abstract class Boost : MonoBehaviour
{
    protected const float DEFAULT_ESTIMATED_BOOST_USING_TIME = 1.0f;

    /// <summary>
    /// Name looked up in the model manager; with an empty name no warning is logged when nothing is
    /// found.
    /// </summary>
    public string skillModelName;
    public UnityEngine.Transform usingFxPrefab;
    public UnityEngine.Animation usingFx;

    public event System.Action<Boost> activateEventHandler;
    public event EventHandler<Boost.BoostUsingEventArgs> usingEventHandler;
    public event System.Action<Boost> breakEventHandler;
    public event System.Action<Boost> deactivateEventHandler;
    public event System.Action<Boost> actionCompleteEvent;

    [SerializeField] public bool isPreInGameBoost;
    [SerializeField] public bool isAutoActivatedBoost;

    private ResourceModel _skill;
    protected GameObject usingFxObject;

    public virtual bool IsDebugBoost
    {
        get
        {
            return false;
        }
    }

    public bool isActive
    {
        get;
        protected set;
    }

    public ResourceModel skill
    {
        get
        {
            // A found model is cached; a failed lookup leaves _skill null, so the lookup runs
            // again on the next access.
            if (_skill == null)
            {
                AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
                if (geManager == null)
                    return null;

                AbstractGEModelManager modelManager = geManager.getModelManager();

                _skill = modelManager.getModelByName(typeof(ResourceModel), skillModelName) as ResourceModel;
                if (_skill == null && skillModelName.Length > 0)
                {
                    Debug.LogWarning(string.Format("can not find ResourceModel with name {0}!", skillModelName), this);
                }
            }

            return _skill;
        }
    }

    public virtual float BoostUsingDuration
    {
        get
        {
            // Never below one second: e.g. a 0.6 s clip and no Animator give 1.0, while a 1.5 s
            // clip gives 1.5.
            return Mathf.Max(UsingFxDuration, UsingFxPrefabDuration, DEFAULT_ESTIMATED_BOOST_USING_TIME);
        }
    }

    protected float UsingFxDuration
    {
        get
        {
            return GetMaxAnimDuration(usingFx);
        }
    }

    protected float UsingFxPrefabDuration
    {
        get
        {
            return GetMaxAnimatorDuration(usingFxPrefab);
        }
    }

    public virtual void activate()
    {
        if (this.isActive)
        {
            return;
        }

        // isActive is set before the hook and the event, so a handler that calls activate again
        // returns early.
        this.isActive = true;

        this.onActivate();

        if (activateEventHandler != null)
            activateEventHandler(this);

    }

    public virtual void deactivate()
    {
        if (!this.isActive)
        {
            return;
        }

        this.isActive = false;

        this.onDeactivate();

        if (this.deactivateEventHandler != null)
            deactivateEventHandler(this);
    }

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
        // Drops subscribers so a destroyed boost keeps no references to its listeners.
        deactivateEventHandler = null;
        activateEventHandler = null;
        breakEventHandler = null;
        deactivateEventHandler = null;
        usingEventHandler = null;
    }

    protected void breakeSelf()
    {
        onBreak();

        if (breakEventHandler != null)
            breakEventHandler(this);
    }

	protected virtual void onActivate()
	{
	}

	protected virtual void onDeactivate()
	{
	}

	protected virtual void onUsing()
	{
		// The controller is fetched under the shuffle controller type and, when present, told to
		// stay active for the estimated boost duration.
		BaseInGameCycleController controller = (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
		if (controller != null)
			controller.ConfirmActivityFor(BoostUsingDuration);

		// Using is raised before the effects start; BoostSwitcher deactivates the boost during
		// this call.
		if (usingEventHandler != null)
			usingEventHandler(this, new BoostUsingEventArgs());

		if (usingFxPrefab != null)
			usingFxObject = InstantiateFxPrefab();

		if (usingFx != null)
			usingFx.Play();
	}

	protected virtual GameObject InstantiateFxPrefab()
	{
		return Instantiate(usingFxPrefab).gameObject; // http://unity3d.com/support/documentation/Manual/Instantiating%20Prefabs.html
	}

	protected virtual void onBreak()
    {
    }

    protected virtual void onActionComplete()
    {
        if (actionCompleteEvent != null)
        {
            actionCompleteEvent(this);
        }
    }

    protected static float GetMaxAnimDuration(Animation a)
    {
        // A missing Animation or clip counts as 0, so the default duration applies.
        if (a == null || a.clip == null)
            return 0f;
        return a.clip.length;
    }

    protected static float GetMaxAnimatorDuration(Transform t)
    {
        if (t == null)
            return 0f;

        // Reads the Animator on the prefab itself, not on a spawned copy; the longest clip in its
        // controller wins, and a missing Animator gives 0.
        Animator animator = t.GetComponent<Animator>();
        if (animator == null)
            return 0f;

        float duration = 0f;
        for (int i = 0; i < animator.runtimeAnimatorController.animationClips.Length; i++)
            duration = Mathf.Max(animator.runtimeAnimatorController.animationClips[i].length, duration);

        return duration;
    }

	public class BoostUsingEventArgs : EventArgs
	{
        public BoostUsingEventArgs()
        {
        }
	}
}
