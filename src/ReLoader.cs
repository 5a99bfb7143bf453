/*
 * Loads the scene named in the inspector as soon as this component starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReLoader : MonoBehaviour
{
    [SerializeField] private string nextSceneName;

    void  Start()
    {
        SceneManager.LoadScene(nextSceneName);
    }
}
