/*
 * Opens a boost popup once the player has been idle long enough with no popup open and no active
 * blobs. Each left mouse button press restarts the countdown, and any open popup pauses it.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blob;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using UnityEngine;

public class CatsOfferScenario : MonoBehaviour
{
  [SerializeField]
  [Header("Попап простоя")]
  private string popupBoostWait;

  private float waitSeconds;
  private bool popupBoostWaitShowed;
  private PopupManager popupManager;
  [SerializeField]
  private float secondsToBoostPopup = 180f;

  public BlobManager blobManager
  {
    get
    {
        return (BlobManager) SceneComponentProvider.GetComponent(typeof (BlobManager));
    }
  }

  private void Start()
  {
    waitSeconds = secondsToBoostPopup;
    popupManager = Singleton<PopupManager>.Instance;
  }

  private void Update()
  {
    if (Input.GetMouseButtonDown(0))
      waitSeconds = secondsToBoostPopup;
    if (popupManager.popupCount != 0)
      return;
    waitSeconds -= Time.deltaTime;
    if ((double) waitSeconds < 0.0 && !popupBoostWaitShowed && (blobManager != null && blobManager.ActiveBlobAmount == 0))
    {
      // The large value stops the check from repeating every frame. The flag is set whether or not
      // a boost was available, so the popup is tried at most once per instance, unless the user
      // data manager is missing; in that case a later click restarts the countdown.
      waitSeconds = 1E+07f;
      QUAVATRAUserDataManger userDataManager = (ComponentProvider.GetProviderComponent(typeof (AbstractGEManager)) as AbstractGEManager).getUserDataManager() as QUAVATRAUserDataManger;
      if (userDataManager == null)
        return;
      if (userDataManager.IsAnyActiveBoostAvailable)
        Singleton<PopupManager>.Instance.OpenPopup(popupBoostWait);
      popupBoostWaitShowed = true;
    }
  }
}
