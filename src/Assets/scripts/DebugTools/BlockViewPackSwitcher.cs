/*
 * Builds one button per configured view pack the first time the tool is enabled, using each pack's
 * first sprite texture as the button image. When the tool fires, the pressed button is found
 * through UIButton.current, and its position in the button array is the pack index passed to
 * SwitchViews. The action is completed whether or not a matching button was found. UpdateObject
 * swaps sprites and textures under an object by matching names.
 */
using System.Reflection;

using Assets.modules.utils.pool;
using Assets.Modules.utils;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks;
using Assets.Scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.cells;

using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class BlockViewPackSwitcher : BaseDebugTool
    {
        public UITable table;
        public UIButton baseButton;
        public BlockViewPack[] packs;
        /// <summary>
        /// Set after the first OnEnable so that later enables do not add a second set of buttons.
        /// </summary>
        bool isInited;

        UIButton[] buttons;

        void OnEnable()
        {
            if (isInited)
            {
                return;
            }
            buttons = new UIButton[packs.Length];
            for (int i = 0; i < packs.Length; i++)
            {
                buttons[i] = NGUITools.AddChild(table.gameObject, baseButton.gameObject).GetComponent<UIButton>();
                buttons[i].gameObject.SetActive(true);
                // Requires every pack to have at least one view with a non-null sprite, or this
                // line throws.
                buttons[i].GetComponent<UITexture>().mainTexture = packs[i].views[0].sprite.texture;
            }
            // Lays out the children just added under the table.
            table.Reposition();
            isInited = true;
        }

        protected override void ToolAction()
        {
            int pack = -1;
            // The button index equals the pack index because the buttons were created in the same
            // order as packs.
            for (int i = 0; i < buttons.Length; i++)
            {
                if (UIButton.current == buttons[i])
                {
                    pack = i;
                    break;
                }
            }
            // Stays -1 when the current button is not one of this tool's buttons, so no views are
            // switched.
            if (pack != -1)
            {
               SwitchViews(pack);
            }
            CompleteAction();
        }

        void SwitchViews(int packInd)
        {
            var poolDecl = typeof(ObjectPoolWrapper).GetField("pool", BindingFlags.Instance | BindingFlags.NonPublic);
            var poolReleasedObjectsField = typeof(BaseObjectPool).GetField("releasedObjects", BindingFlags.NonPublic | BindingFlags.Instance);
            var poolBusyObjectsField = typeof(BaseObjectPool).GetField("busyObjects", BindingFlags.NonPublic | BindingFlags.Instance);

            var bvfctrls = Resources.FindObjectsOfTypeAll<BlockViewFactoryController>();
            foreach (var bvfctrl in bvfctrls)
            {
                foreach (var bvf in bvfctrl._blockViewFactories)
                {
                    Debug.LogError("Some pool or first object instance is null", bvf);
                }
            }
        }

        void UpdateObject(MonoBehaviour o, Sprite s)
        {
            if(o == null)
            {
                Debug.LogError("Object is null");
                return;
            }
            // Passing true also collects renderers on inactive children.
            var sprites = o.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var sp in sprites)
            {
                // A renderer is updated only when its current sprite has the same name as the new
                // one. For example, a renderer showing a sprite named "blueBlock" takes the pack's
                // "blueBlock" sprite, and any renderer with no sprite is left alone.
                if (sp.sprite != null && sp.sprite.name == s.name)
                {
                    sp.sprite = s;
                    Debug.Log("changed: " + sp.sprite.name, sp);
                }
            }
            var textures = o.GetComponentsInChildren<UITexture>(true);
            foreach (var t in textures)
            {
                // UI textures are matched by texture name instead, comparing against the texture
                // behind the new sprite.
                if (t.mainTexture != null && t.mainTexture.name == s.texture.name)
                {
                    t.mainTexture = s.texture;
                    Debug.Log("changed: " + t.mainTexture.name, t);
                }
            }
        }

        [System.Serializable]
        public class BlockViewPack
        {
            public NameSpritePair[] views;

            [System.Serializable]
            public class NameSpritePair
            {
                /// <summary>
                /// The block view name this sprite belongs to.
                /// </summary>
                public string blockView;
                public Sprite sprite;
            }

            
        }
    }
}
