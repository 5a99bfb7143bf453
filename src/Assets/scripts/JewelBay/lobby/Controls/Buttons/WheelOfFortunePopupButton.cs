/*
 * A popup button that opens PopupResource on click. At Start it shows the user's count for the
 * resource model named "wheel_spin" in an optional counter label. The count is read only once, so
 * the label does not follow later changes.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

namespace Assets.scripts.JewelBay.lobby.Controls.Buttons
{
    public class WheelOfFortunePopupButton : PopupButton
    {
        ResourceModel _wheelResourceModel;
        AbstractGEManager _abstractGeManager;

        public UILabel _counterLabel;

        public UILabel CounterLabel
        {
            get { return _counterLabel; }
        }

        public override void Click()
        {
            Singleton<PopupManager>.Instance.OpenPopup(PopupResource, null, null);
        }

        void Start()
        {
            _abstractGeManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            _wheelResourceModel = _abstractGeManager.getModelManager().getModelByName(typeof(ResourceModel), "wheel_spin") as ResourceModel;
            // The label is optional, but the model is looked up in any case.
            if (CounterLabel != null)
            {
                CounterLabel.text = _wheelResourceModel.ResourceUserData.Value.ToString();
            }
        }


    }
}
