using Assets.Modules.PopupManager;
using SocialClientModule;
using UnityEngine;

namespace Assets.scripts.lobby.popups
{
    /// <summary>
    /// Tells the player that a friend was passed on the map: the friend's picture and name, and the
    /// level the friend stands on, counted from 1.
    /// </summary>
    public class OvertakeMapPopup : BaseNGUIPopup
    {
        [SerializeField]
        private OvertakeUserContainer friendContainer;

        [SerializeField]
        private UILabel levelLabel;

        [HideInInspector]
        public ISocialUser friend;

        [HideInInspector]
        public UserResult friendResult;

        protected override void Start()
        {
            base.Start();

            if (friend != null)
            {
                friendContainer.User = friend;
                // Only the first space-separated word of the name is shown.
                friendContainer.Name.text = friend.Name.Split(' ')[0];
            }

            if (friendResult != null)
            {
                levelLabel.text = string.Format(levelLabel.text, friendResult.level + 1);
            }
        }
    }
}
