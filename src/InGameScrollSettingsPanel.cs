/*
 * In-game settings panel that swaps a camera object and its open button around the panel being
 * shown, and enables a block collider while the panel is shown.
 */
using UnityEngine;

public class InGameScrollSettingsPanel : ScrollSettingsPanel 
{
  [SerializeField]
  [Header("Block Collider")]
  private GameObject _blockCollider;
 
  
  [Header("Camera GameObject")]
  [SerializeField]
  private GameObject camera;
  [SerializeField]
  [Header("Button GameObject")]
  private GameObject button;
  
  public override void OnButtonClick()
  {
      // Shows the camera and hides the button before opening; this is skipped while the panel is
      // locked.
      if(camera != null && !_isPanelShow && !isLock)
      {
          camera.SetActive(true);
          button.SetActive(false);
      }
    
      if (isLock) return;
      base.OnButtonClick();
      // The collider matches _isPanelShow as the base click leaves it.
      _blockCollider.SetActive(_isPanelShow);
  }
  protected override void OnTweenerFinish()
  {
      base.OnTweenerFinish();
      
      
      // When a tween finishes with the panel hidden, the button returns and the camera is turned
      // off.
      if(!_isPanelShow)
      {
          button.SetActive(true);
          camera.SetActive(false);
      }
  }
}
