/*
 * Chooses and swaps the ship texture on the attached UITexture to match the life resource's state.
 * Awake caches the widget and life resource, subscribes to the resource's infinite and value
 * change events, and builds a threshold table from the configured products. Start and both event
 * handlers call UpdateSprite. UpdateSprite builds a texture name and skips the work if that name
 * is already shown; otherwise it unloads the old texture, loads the new one from Resources, falls
 * back to a default name if needed, and applies it. OnDestroy unloads the texture and removes both
 * event handlers.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using GEM;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.JewelBay.Components
{
    [RequireComponent(typeof(UITexture))]
    public class NguiShipSpriteSelector : MonoBehaviour
    {
        /// <summary>
        /// These are product model names. Each found product adds one threshold to expireDates in
        /// list order. A name with no matching product model adds nothing.
        /// </summary>
        [SerializeField]
        private List<string> _products = new List<string>();

        private UITexture shipWidget;

        private ResourceModel lifeResource;

        private Texture shipTexture;

        private string shipTextureName;

        private string shipTextureNameTmpl = "ship_{0}";

        private string limShipTextureNameTmpl = "lim_{0}";

        private string unlimShipTextureNameTmpl = "unlim_{0}";

        private string defaultShipTextureName = "ship_lim_5";

        /// <summary>
        /// Index 0 holds a fixed 0 added in Awake, followed by one value per found product.
        /// GetShipTextureName scans this list to pick the unlimited-ship tier.
        /// </summary>
        private List<double> expireDates = new List<double>();

        public void UpdateSprite()
        {
            string name = GetShipTextureName();

            if (String.Equals(name, shipTextureName))
            {
                return;
            }

            UnloadShipTexture();

            shipTexture = UnityEngine.Resources.Load<Texture>(name);
            // If no asset exists under the computed name, the default is loaded instead.
            // shipTextureName then records the name that was actually loaded.
            if (shipTexture == null)
            {
                name = defaultShipTextureName;
                shipTexture = UnityEngine.Resources.Load<Texture>(name);
            }

            shipTextureName = name;

            shipWidget.mainTexture = shipTexture;
            // NGUI resizes the widget to the texture's native pixel size.
            shipWidget.MakePixelPerfect();
        }

        private void Awake()
        {
            shipWidget = gameObject.GetComponent<UITexture>();
            AbstractGEManager manager = ComponentProvider.GetProviderComponent(
                typeof(AbstractGEManager)) as AbstractGEManager;
            CommonGEModelManager modelManager = (CommonGEModelManager)manager.getModelManager();
            lifeResource = modelManager.LifeResource;
            lifeResource.ResourceUserData.InfiniteUntilChangedEvent += OnResourceInfiniteChanged;
            lifeResource.ResourceUserData.ValueChangedEvent += OnResourceValueChanged;

            // This leading 0 acts as a floor: any positive expiry time exceeds it, so the scan
            // finds a tier of at least 1.
            expireDates.Add(0);

            for (int i = 0; i < _products.Count; i++)
            {
                ProductModel model = modelManager.getModelByName(typeof(ProductModel), _products[i]) as ProductModel;

                if (model == null)
                {
                    continue;   
                }

                // Only the first modification is read. Its field_value is used when set; otherwise
                // field_delta's value is used.
                UDModification modification = model.modifications.Count > 0 ? model.modifications[0] : null;

                if (modification == null)
                {
                    expireDates.Add(0);
                }
                else
                {
                    expireDates.Add(modification.field_value ?? modification.field_delta.Value);
                }
            }
        }

        private void Start()
        {
            UpdateSprite();
        }

        private void OnDestroy()
        {
            UnloadShipTexture();
            lifeResource.ResourceUserData.InfiniteUntilChangedEvent -= OnResourceInfiniteChanged;
            lifeResource.ResourceUserData.ValueChangedEvent -= OnResourceValueChanged;
        }

        private void OnResourceInfiniteChanged(int resourceValue)
        {
            UpdateSprite();
        }

        private void OnResourceValueChanged(int prevValue)
        {
            UpdateSprite();
        }

        private void UnloadShipTexture()
        {
            // The name is cleared together with the texture, so the next UpdateSprite cannot treat
            // the unloaded asset as the current one.
            if (shipTexture != null)
            {
                shipWidget.mainTexture = null;
                UnityEngine.Resources.UnloadAsset(shipTexture);

                shipTexture = null;
                shipTextureName = null;
            }
        }

        private string GetShipTextureName()
        {
            string format = shipTextureNameTmpl;
            string valueStatus;
            if (lifeResource.ResourceUserData.IsInfinited)
            {
                int expireDateIndex = 0;

                // Scans from the end for the last threshold that the expiry time exceeds, and
                // takes the index after it. For example, with thresholds {0, 100, 200} and an
                // expiry of 150, i=1 matches and the tier is 2. An expiry of 0 matches nothing and
                // the tier stays 0.
                for (int i = expireDates.Count - 1; i >= 0; i--)
                {
                    int expireTime = lifeResource.ResourceUserData.InfiniteExpireTime;

                    if (expireTime > expireDates[i])
                    {
                        expireDateIndex = i + 1;
                        break;
                    }
                }

                // The tier is capped at 2, so extra products beyond the second never produce a
                // higher texture name.
                expireDateIndex = Mathf.Clamp(expireDateIndex, 0, 2);

                valueStatus = String.Format(unlimShipTextureNameTmpl, expireDateIndex);
            }
            else
            {
                // The life count is clamped to 1..5. For example, 0 lives gives "lim_1" and 8
                // gives "lim_5".
                int value = Mathf.Clamp(lifeResource.ResourceUserData.Value, 1, 5);

                valueStatus = String.Format(limShipTextureNameTmpl, value);
            }

            // The status is wrapped in the ship template, for example "ship_lim_3" or
            // "ship_unlim_2".
            return String.Format(format, valueStatus);
        }
    }
}
