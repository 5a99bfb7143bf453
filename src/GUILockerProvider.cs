/*
 * Keeps one GUILocker under the PopupManager singleton's PopupParent. It creates the locker on
 * enable and, after any active-scene change, creates it again if the previous one was destroyed.
 * When no PopupManager or parent exists, creation is skipped and the locker stays null until the
 * next enable or scene change. The locker's DestroyedEvent clears the reference so that a new one
 * can be made.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GUILockerProvider : MonoBehaviour
{
    [SerializeField]
    private GUILocker guiLockerPrefab;

    private GUILocker currentGuiLocker;

    private Transform guiLockerParent
    {
        get
        {
            PopupManager popupManager = Singleton<PopupManager>.Instance;
            if (popupManager != null)
            {
                return popupManager.PopupParent;
            }
            return null;
        }
    }

    public T GetGuiLocker<T>() where T : GUILocker
    {
        if (currentGuiLocker != null)
        {
            // The cast throws InvalidCastException if the current locker is not a T.
            return (T)(object)currentGuiLocker;
        }
        return null;
    }

    private void OnEnable()
    {
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
        if (currentGuiLocker == null)
        {
            CreateCurrentGuiLocker();
        }
    }

    private void OnActiveSceneChanged(Scene scene, Scene another)
    {
        if (currentGuiLocker == null)
        {
            CreateCurrentGuiLocker();
        }
    }

    private void OnDisable()
    {
        // Paired with the subscription in OnEnable, so a disabled provider does not recreate
        // lockers on scene changes.
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }

    private void CreateCurrentGuiLocker()
    {
        currentGuiLocker = CreateGuiLocker();
        if (currentGuiLocker != null)
        {
            currentGuiLocker.DestroyedEvent += OnLockerDestroyedEvent;
        }
    }

    private GUILocker CreateGuiLocker()
    {
        if (guiLockerParent == null)
        {
            return null;
        }
        // NGUITools.AddChild instantiates the prefab under the parent; the locker's own Awake then
        // deactivates it until Show is called.
        GUILocker component = NGUITools.AddChild(guiLockerParent.gameObject, guiLockerPrefab.gameObject).GetComponent<GUILocker>();
        return component;
    }

    private void OnLockerDestroyedEvent(GUILocker sender)
    {
        // Dropping the reference here lets the next enable or scene change create a fresh locker.
        sender.DestroyedEvent -= OnLockerDestroyedEvent;
        currentGuiLocker = null;
    }
}
