/*
 * When the scene starts, starts every music change rule listed in actions, handing each the
 * in-game cycle controller found through the scene provider.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.Sound
{
    public class IngamePlaylistController : MonoBehaviour
    {
        private BaseInGameCycleController IngameCycleController {
            get {
                return SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;
            }
        }

        public AbstractMusicChangeRule[] actions;
        
        void Start()
        {
            if (actions == null || actions.Length == 0)
            {
                return;
            }
            
            // Looked up once, so every rule receives the same controller instance.
            var ingameCycleController = IngameCycleController;
            
            foreach (var aAction in actions)
            {
                aAction.Init(ingameCycleController);
            }
        }

    }
}
