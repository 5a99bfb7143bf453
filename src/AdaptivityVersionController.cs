/*
 * Picks a behaviour profile from the current user's focus group and keeps it current when the
 * profile or focus group changes. AdaptivityVersionController looks up the focus group and user
 * profile controllers through ComponentProvider on every access. Its constructor subscribes to
 * their change events, and each event rebuilds adaptivityVersionModel from the focus group's
 * adaptivityVersion number. AdaptivityVersionModel turns that number into a version and two
 * boolean flags.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers;

/// <summary>
/// The main class of Adaptivity version for changing behaviour
/// </summary>
public class AdaptivityVersionController
{
    /// <summary>
    /// TrySetModel replaces this with a new instance each time it succeeds, so a caller that kept
    /// an earlier reference keeps the old flags.
    /// </summary>
    public AdaptivityVersionModel adaptivityVersionModel;

    private FocusGroups.FocusGroupController FocusGroupController
    {
        get { return ComponentProvider.GetProviderComponent(typeof(FocusGroups.FocusGroupController)) as FocusGroups.FocusGroupController; }
    }

    private IUserProfileController UserProfileController
    {
        get { return ComponentProvider.GetProviderComponent(typeof(IUserProfileController)) as IUserProfileController;}
    }

    private FocusGroups.FocusGroupInfo CurrentFocusGroupInfo
    {
        get
        {
            var upController = UserProfileController;
            if (upController == null)
                return null;
            var upProvider = upController.UserProfile;
            if (upProvider == null)
                return null;
            return upProvider.FocusGroup;
        }
    }

    /// <summary>
    /// Both handlers are attached before the first TrySetModel, so a profile or focus group that
    /// arrives later still updates the model. When no focus group info exists yet, the model falls
    /// back to version 1.
    /// </summary>
    public AdaptivityVersionController()
    {
        FocusGroupController.FocusGroupChanged += OnFocusGroupChanged;
        UserProfileController.DataUpdated += OnUserProfileLoaded;
        TrySetModel();
        if (adaptivityVersionModel == null)
        {
            adaptivityVersionModel = new AdaptivityVersionModel(1);
            DebugConsole.Log("Default AdaptivityVersionModel", UnityEngine.LogType.Log);
        }
    }

    void OnUserProfileLoaded(UserProfileController userProfileController)
    {
        TrySetModel();
    }

    void OnFocusGroupChanged()
    {
        TrySetModel();
    }

    void TrySetModel()
    {
        // Returns early and keeps the current model when the controller, its profile or the focus
        // group is missing.
        var currentFGInfo = CurrentFocusGroupInfo;
        if (currentFGInfo == null)
            return;
        adaptivityVersionModel = new AdaptivityVersionModel(currentFGInfo.adaptivityVersion);
        DebugConsole.Log("AdaptivityVersionModel ver" + adaptivityVersionModel.version, UnityEngine.LogType.Log);
    }

}

/// <summary>
/// Models of Adaptivity version
/// </summary>
public class AdaptivityVersionModel
{
    public int version;
    public bool useDestributionPenaltyFix;
    public bool useKarmaFix;

    /// <summary>
    /// Version 2 turns on the first flag, 3 the second and 4 both. Any other value, such as 0 or 7,
    /// falls to version 1 with both flags off, so version can differ from the argument.
    /// </summary>
    public AdaptivityVersionModel(int version)
    {
        switch (version)
        {
            case 2:
                InitVer2();
                break;
            case 3:
                InitVer3();
                break;
            case 4:
                InitVer4();
                break;
            default:
                InitVer1();
                break;
        }
    }

    void InitVer1()
    {
        version = 1;
        useDestributionPenaltyFix = false;
        useKarmaFix = false;
    }

    void InitVer2()
    {
        version = 2;
        useDestributionPenaltyFix = true;
        useKarmaFix = false;
    }

    void InitVer3()
    {
        version = 3;
        useDestributionPenaltyFix = false;
        useKarmaFix = true;
    }

    void InitVer4()
    {
        version = 4;
        useDestributionPenaltyFix = true;
        useKarmaFix = true;
    }
}
