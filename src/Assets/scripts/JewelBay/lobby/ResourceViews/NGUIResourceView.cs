using UnityEngine;

namespace Assets.scripts.JewelBay.lobby
{
    /// <summary>
    /// A resource amount written into an NGUI label next to the resource's icon.
    /// </summary>
    public class NGUIResourceView : ResourceView
    {
        [SerializeField]
        private UILabel countLabel;

        private int resourceCount;

        public override int ResourceCount
        {
            get { return resourceCount; }
            set
            {
                resourceCount = value;
                countLabel.text = resourceCount.ToString();
            }
        }

        public override void SetLabelColor(Color color)
        {
            countLabel.color = color;
        }
    }
}
