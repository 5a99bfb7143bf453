using Assets.modules.utils.Json;

/// <summary>
/// A character that keeps the last animation it was told to play: the trigger is saved with its
/// user data and played again once its rig is spawned after a load, and idle stops leave it
/// running.
/// </summary>
public class AnimSaveableIsoAlive : IsoAlive
{
    private const string SAVED_ANIMATION_KEY = "anim";

    private string savedAnimation;

    public bool HaveSavedAnimation
    {
        get { return !string.IsNullOrEmpty(savedAnimation); }
    }

    public override void Init(IsoModel model)
    {
        JSONNode json = (model.UserData as IsoModelUserData).Json;
        if (json != null && json.ContainsKey(SAVED_ANIMATION_KEY))
        {
            savedAnimation = json[SAVED_ANIMATION_KEY].Value;
        }
        base.Init(model);
    }

    public override void DoActionAnimate(string triggerName)
    {
        savedAnimation = triggerName;
        base.DoActionAnimate(triggerName);
    }

    public override JSONNode GetSaveData()
    {
        JSONNode root = base.GetSaveData();
        if (HaveSavedAnimation)
        {
            root[SAVED_ANIMATION_KEY] = savedAnimation;
        }
        else
        {
            root.Remove(SAVED_ANIMATION_KEY);
        }
        return root;
    }

    protected override void InitOnRigSpawned()
    {
        base.InitOnRigSpawned();
        if (HaveSavedAnimation && currentAnimRig != null)
        {
            currentAnimRig.SetTrigger(savedAnimation);
        }
    }
}
