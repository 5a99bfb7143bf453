using Assets.Modules.utils.TypeUtils;
using UnityEngine;

public class FriendView : NGUISocialPlayerView
{
    public UILabel LevelLabel;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// The suffix is a fixed Russian word meaning "level"; it is not localized.
    /// </summary>
    public void SetLevelLabel(int levelNumber)
    {
        LevelLabel.text = string.Format((levelNumber + " уровень"));
    }
}
