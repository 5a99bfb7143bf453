/*
 * Represents a dialogue database item whose image comes from an asset bundle. Reading ItemImage
 * loads a Sprite on first use, keeps its texture, and sets reverseTextureScale from the sprite's
 * pixels per unit. The ChatMapper constructor fills the item's ID and fields through Assign.
 */
using System;

using UnityEngine;

using PixelCrushers.DialogueSystem.ChatMapper;
namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// Represents a Item in a Dialogue Database.
    /// </summary>
    [Serializable]
    public class Item : Asset
    {

        public PathAndBundleNamePair imageSourcePath = null;
        
        public int reverseTextureScale = 0;


        /// <summary>
        /// NonSerialized keeps the loaded texture and sprite out of saved data, so after loading
        /// they are rebuilt from imageSourcePath.
        /// </summary>
        [NonSerialized]
        private Texture2D itemImage = null;
        [NonSerialized] 
        private Sprite itemSprite = null;
        const int BASE_TEX_PPU = 100;

        public Item()
        {
        }

        public Item(Item sourceItem) : base(sourceItem)
        {
            imageSourcePath = sourceItem.imageSourcePath;
            // Reads the source's ItemImage property, which can start a load on the source. The
            // sprite is not copied.
            itemImage = sourceItem.ItemImage;
        }

        public Item(ChatMapper.Item chatMapperItem)
        {
            Assign(chatMapperItem);
        }
      
        /// <summary>
        /// The load is triggered when neither an image nor a sprite is present, so a failed load is tried again on every
        /// read.
        /// </summary>
        public Texture2D ItemImage 
        {
            get
            {
                if (itemImage == null && itemSprite == null)
                {
                    LoadItemImage();
                }
                return itemImage; }
            set { itemImage = value; } }

        public bool IsItem
        {
            get { return LookupBool("Is Item"); }
            set { Field.SetValue(this.fields, "Is Item", value); }
        }

        public void Assign(ChatMapper.Item chatMapperItem)
        {
            // A null ChatMapper item leaves this item unchanged.
            if (chatMapperItem == null) return;
            Assign(chatMapperItem.ID, chatMapperItem.Fields);
           
        }

        private void LoadItemImage()
        {
            itemSprite = AssetBundles.CommonAssetBundleManager.LoadAssetFromBundleStatic<Sprite>(imageSourcePath);
            if (itemSprite == null)
                return;
            itemImage = itemSprite.texture;
            // 100 is an int and pixelsPerUnit a float, so the division is in floats, then rounded
            // up. 50 gives 2, 32 gives 3.125, which becomes 4, and 200 gives 0.5, which becomes 1.
            reverseTextureScale = Mathf.CeilToInt(BASE_TEX_PPU / itemSprite.pixelsPerUnit);
        }
    }
}
