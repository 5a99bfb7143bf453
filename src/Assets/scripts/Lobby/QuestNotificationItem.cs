/*
 * Shows one quest notification entry and removes it after it hides. Show fills the label and icon,
 * keeping the previous icon when none is given, plays the notification sound and snaps the tween
 * to its start. Hide lowers all three widgets' depth by 3 and plays the tween back, destroying the
 * object when it finishes.
 */
using Assets.Modules.utils.singletone;
using Assets.modules.Sounds;
using UnityEngine;

namespace Assets.Scripts.Lobby {
  public class QuestNotificationItem : MonoBehaviour {
    public UILabel nameLabel;
    public UITexture iconTexture;
    public UIWidget widget;
    public TweenPosition tweener;

    private string soundEvent = "QuestNotification";
     
    public void Show(string questName, Texture2D questIcon, Vector3 from, Vector3 to) {
      gameObject.SetActive(true);
      nameLabel.text = questName;
      if (questIcon != null) {
        iconTexture.mainTexture = questIcon;
      }
      Singleton<AudioManager>.Instance.SoundController.Play(soundEvent, transform.position);
      tweener.from = from;
      tweener.to = to;
      tweener.transform.localPosition = from;
    }
    public void Hide() {
      nameLabel.depth -= 3;
      iconTexture.depth -= 3;
      widget.depth -= 3;
      tweener.AddOnFinished(OnDisappeared);
      tweener.PlayReverse();
    }
    private void OnDisappeared() {
      Destroy(gameObject);
    }
  }
}
