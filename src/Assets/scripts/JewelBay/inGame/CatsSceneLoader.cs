/*
 * Lets a level start only while the player has lives: the CheckInGameResources override delegates
 * to a static check. That check finds the model manager through ComponentProvider and passes when
 * the life resource is infinite or its value is above zero. A missing manager or model manager
 * makes it return false. The lvlModel argument is not read.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.inGame;
using Assets.scripts.moduleImplementations.GEManagerImpl;
using GameSettingsModule;

namespace Assets.scripts.JewelBay.inGame
{
    public class CatsSceneLoader : GameSceneLoader
    {
        public static bool CheckLifeResources(LvlModel lvlModel)
        {
            AbstractGEManager abstractGEManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            var models = abstractGEManager == null ? null : abstractGEManager.getModelManager() as GEM.CommonGEModelManager;
            if (models == null)
            {
                return false;
            }
            ResourceUserData lives = models.LifeResource.ResourceUserData;
            return lives.IsInfinited || lives.Value > 0;
        }

        protected override bool CheckInGameResources(LvlModel lvlModel)
        {
            return CatsSceneLoader.CheckLifeResources(lvlModel);
        }
    }
}
