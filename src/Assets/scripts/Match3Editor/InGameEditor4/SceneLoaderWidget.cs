using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class SceneLoaderWidget : MonoBehaviour
    {        
        private bool isFirst = true;

        public void OnPopupListItemSelected()
        {
            //IMPORTANT: the first call is ignored so that the initial selection does not load a scene.
            if (isFirst)
            {
                isFirst = false;
                return;
            }

            // The selected item's text is used as the scene name or path.
            SceneManager.LoadScene(UIPopupList.current.value);
        }
    }
}
