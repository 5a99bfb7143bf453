/*
 * On winning, loads the InGameEditor4 scene instead of the lobby, after first notifying scene
 * components that the scene is unloading.
 */
using UnityEngine.SceneManagement;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.scenarios;

namespace Assets.scripts.inGame.scenarios 
{
    public class EditorWinScenario : WinScenario 
    {        
        protected override bool goToLobby() 
        {
            SceneComponentProvider.NotifyOnSceneUnloading();
            SceneManager.LoadScene("InGameEditor4");
            return true;
        }
    }

}
