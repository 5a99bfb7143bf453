/*
 * On losing, loads the InGameEditor4 scene instead of the lobby, after notifying scene components
 * of the unload.
 */
using UnityEngine.SceneManagement;
using Assets.Modules.utils.singletone;

namespace Assets.scripts.inGame.scenarios
{
    public class EditorLoseScenario : LoseScenario 
    {      
        protected override void goToLobby()
        {
            SceneComponentProvider.NotifyOnSceneUnloading();
            SceneManager.LoadScene("InGameEditor4");  
        }
    }
}
