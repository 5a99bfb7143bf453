using UnityEngine;
using Assets.Modules.utils.singletone;
using AssetBundles;

namespace PixelCrushers.DialogueSystem.NGUI
{
    /// <summary>
    /// This barking intention blob component uses NGUI UIWidget for the barking
    /// intention blob. In your Barking screen, create a screen-filling panel with
    /// this component as the root GameObject. Put the panel on a higher
    /// layer than the main dialogue UI so that barks "ride" on top of 
    /// the dialogue UI.
    /// 
    /// For the barking intention blob, add a child panel and add the other components here,
    /// for example a UI Sprite for the background. Set this child panel's 
    /// Layer to the NGUI layer designated for characters, not for the main
    /// dialogue UI. This ensures the barking intention dialogue blob "rides" above other
    /// on-screen characters and doesn't jump in front of the main dialogue UI.
    /// 
    /// See the example prefab for more details.
    /// </summary>
    public class NGUIBarkIntentionBlob : AbstractBarkIntentionBlob
    {

        public UIWidget widget;
        public UITexture uiTexture;
        public UITweener appearTween;
        public UITweener disappearTween;
        public int marginTop = 40;
        public int marginBot = 40;
        public int marginLeft = 40;
        public int marginRight = 40;

        Transform blobAnchor = null;
        Camera targetCamera = null;
        Camera blobCamera = null;
        Vector3 leftBottom;
        Vector3 rightTop;

        public override void Hide()
        {
            if (appearTween != null && appearTween.enabled)
            {
                // Stops the appear tween so it does not keep driving values while the disappear
                // tween plays.
                appearTween.enabled = false;
            }
            if (disappearTween != null)
            {
                disappearTween.AddOnFinished(OnDisappeared);
                disappearTween.PlayForward();
            }
            else
            {
                OnDisappeared();
            }
        }

        protected override void SetupBlob(Texture2D iconTexture)
        {
            uiTexture.mainTexture = iconTexture;
            // Sizes the texture widget to the icon's pixel size before it is shown.
            uiTexture.MakePixelPerfect();
            if (appearTween != null)
            {
                appearTween.PlayForward();
            }
        }

        /// <summary>
        /// Same follow-and-clamp as the text bubble: place over the anchor, then push back inside
        /// the margin box.
        /// </summary>
        protected override void FollowTarget()
        {
            if (blobAnchor == null)
            {
                return;
            }

            Vector3 newPos = targetCamera.WorldToViewportPoint(blobAnchor.position);
            newPos = blobCamera.ViewportToWorldPoint(newPos);
            newPos.z = 0;
            transform.position = newPos;

            Vector3 deltaPos = widget.worldCorners[2] - rightTop;
            if (deltaPos.x > 0)
            {
                newPos.x -= deltaPos.x;
            }
            if (deltaPos.y > 0)
            {
                newPos.y -= deltaPos.y;
            }

            deltaPos = widget.worldCorners[0] - leftBottom;
            if (deltaPos.x < 0)
            {
                newPos.x -= deltaPos.x;
            }
            if (deltaPos.y < 0)
            {
                newPos.y -= deltaPos.y;
            }

            transform.position = newPos;
        }

        protected override void SetupFollowTarget()
        {
            var isoFieldObject = Assets.Scripts.Lobby.IsoFieldController.Instance.GetIsoFieldObjectByName(characterName);
            if (isoFieldObject == null) {
                throw new System.NotImplementedException ("Implement barking object == null handler");
            }
            blobAnchor = isoFieldObject.BarkBlobPos;

            targetCamera = NGUITools.FindCameraForLayer(blobAnchor.gameObject.layer);
            blobCamera = NGUITools.FindCameraForLayer(gameObject.layer);
            if (uiTexture != null) uiTexture.ResetAndUpdateAnchors();
            if (widget != null) widget.ResetAndUpdateAnchors();
            leftBottom = blobCamera.ViewportToWorldPoint(Vector2.zero);
            rightTop = blobCamera.ViewportToWorldPoint(Vector2.one);
            // Margins are turned from root-local pixels into world units. See the text bubble for
            // a worked number.
            leftBottom += widget.root.transform.TransformVector(marginLeft, marginBot, 0);
            rightTop -= widget.root.transform.TransformVector(marginRight, marginTop, 0);
        }

        private void OnDisappeared()
        {
            Destroy(gameObject);
        }

    }

    /// <summary>
    /// Shows an instantiated prefab inside uiTexture instead of a plain texture icon.
    /// </summary>
    public class NGUIBarkIntentionBlobFromPrefab : NGUIBarkIntentionBlob
    {
        
        public string PrefabName { get; private set; }
        protected const string PREFABS_FOLDER = "IntentionBlobPrefabs/";
        private const string BUNDLE_NAME = "res";
        
        GameObject instance;

        /// <summary>
        /// SetupBlob runs before SetupFollowTarget, so uiTexture already has the prefab's size when
        /// its anchors are reset. inited is set only after both steps.
        /// </summary>
        public override void Show(string characterName, string iconName)
        {
            gameObject.SetActive(true);

            PrefabName = iconName;
            this.characterName = characterName;

            SetupBlob(LoadObject(iconName));
            SetupFollowTarget();

            inited = true;
        }

        /// <summary>
        /// This overload takes a GameObject. It is separate from the Texture2D SetupBlob it sits
        /// beside.
        /// </summary>
        void SetupBlob(GameObject resource)
        {
            // The prefab is parented under uiTexture. Its local transform is reset so it sits at
            // the texture's origin whatever values the prefab was saved with.
            instance = Instantiate(resource, uiTexture.transform);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localEulerAngles = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            var _instanceWidget = instance.GetComponent(typeof(UIWidget)) as UIWidget;
            // uiTexture takes the prefab widget's size so its bounds match the shown icon.
            uiTexture.width = _instanceWidget.width;
            uiTexture.height = _instanceWidget.height;

            if (appearTween != null)
            {
                appearTween.PlayForward();
            }
        }

        GameObject LoadObject(string prefabName)
        {
            GameObject _resObj = null;
            // The icon name "x" loads "IntentionBlobPrefabs/x.prefab". On failure null is returned
            // and only a log line is written.
            _resObj = Singleton<CommonAssetBundleManager>.Instance.LoadResource(PREFABS_FOLDER + prefabName + ".prefab") as GameObject;
            
            if (_resObj == null)
            {
                DebugConsole.Log("Can't load blob prefab at path :: " + PREFABS_FOLDER + prefabName + ".prefab");
            }

            return _resObj;
        }
    }
}
