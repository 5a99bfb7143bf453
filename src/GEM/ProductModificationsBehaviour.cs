/*
 * Holds the modifications a product applies and decides which of them take effect. The simple
 * behaviour returns its stored list as is. The dynamic behaviour works only when a model manager
 * can be reached through the component provider: it then rebuilds every modification and trims
 * resource count deltas so the resource stays inside its limits. Both keep one list, which the
 * Modifications setter replaces.
 */
using System.Collections.Generic;

namespace GEM
{
    public abstract class ProductModificationsBehaviour
    {
        public abstract List<UDModification> Modifications { get; set; }
        public abstract List<UDModification> ApplicableModifications { get; }
    }

    public class SimpleProductModificationsBehaviour : ProductModificationsBehaviour
    {
        private List<UDModification> modifications;

        public SimpleProductModificationsBehaviour()
        {
            this.modifications = new List<UDModification>();
        }

        public override List<UDModification> Modifications
        {
            set
            {
                this.modifications = value;
            }

            get
            {
                return this.modifications;
            }
        }

        public override List<UDModification> ApplicableModifications
        {
            get
            {
                return this.modifications;
            }
        }
    }

    public class DynamicProductModificationsBehaviour : ProductModificationsBehaviour
    {
        private List<UDModification> baseModifications;

        public DynamicProductModificationsBehaviour()
        {
            this.baseModifications = new List<UDModification>();
        }

        public override List<UDModification> Modifications
        {
            set
            {
                this.baseModifications = value;
            }

            get
            {
                return this.baseModifications;
            }
        }

        /// <summary>
        /// When no model manager is found, the stored list itself is returned. Otherwise a new list
        /// is built on each read, with one entry for each stored modification, in the same order.
        /// </summary>
        public override List<UDModification> ApplicableModifications
        {
            get
            {
                AbstractGEModelManager modelManager = this.ModelManager;
                if (modelManager == null)
                    return this.baseModifications;

                List<UDModification> actualModifications = new List<UDModification>(this.baseModifications.Count);
                for (int i = 0, n = this.baseModifications.Count; i < n; ++i)
                {
                    actualModifications.Add(this.CreateActualModification(this.baseModifications[i], modelManager));
                }

                return actualModifications;
            }
        }

        /// <summary>
        /// Looked up again on every read, so it reflects whatever the component provider returns at
        /// that moment. It is null when the provider gives no AbstractGEManager.
        /// </summary>
        private AbstractGEModelManager ModelManager
        {
            get
            {
                AbstractGEManager geManager = Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
                return (geManager != null) ? geManager.getModelManager() : null;
            }
        }

        /// <summary>
        /// Copies the target and field data of the modification and builds a new one from them.
        /// Only entries that change the field "count" by a delta are adjusted; every other entry is
        /// recreated unchanged.
        /// </summary>
        private UDModification CreateActualModification(UDModification baseModification, AbstractGEModelManager modelManager)
        {
            System.Type modelType = baseModification.modelType;
            int? model_id = baseModification.model_id;
            string model_name_id = baseModification.model_name_id;
            string field_name = baseModification.field_name;
            int? field_value = baseModification.field_value;
            int? field_delta = baseModification.field_delta;

            // Special handling for resources: limit increment to maxCapacity
            if (field_name == "count" && field_delta.HasValue)
            {
                Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel resourceModel = null;
                // A name id takes precedence over a numeric id when both are present.
                if (!string.IsNullOrEmpty(model_name_id))
                {
                    resourceModel = modelManager.getModelByName(modelType, model_name_id) as Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;
                }
                else if (model_id.HasValue)
                {
                    resourceModel = modelManager.getModelById(modelType, model_id.Value) as Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;
                }

                // A resource that cannot be found is logged, and the modification is returned
                // unadjusted.
                if (resourceModel == null)
                {
                    string log = string.Format("Failed to find resource {0}|{1}", model_id.HasValue ? model_id.Value.ToString() : "null", model_name_id);
                    DebugConsole.Log(log);
                    return baseModification;
                }

                ResourceUserData resourceUserData = resourceModel.ResourceUserData;
                int currentValue = resourceUserData.Value;
                int actualValue = resourceUserData.Value + field_delta.Value;
                int clampedValue = UnityEngine.Mathf.Clamp(actualValue, resourceUserData.MinValue, resourceUserData.IncrementalMaxValue);
                // The delta is shifted by the amount that clamping removed. Example: Value 8,
                // MinValue 0, IncrementalMaxValue 10 and delta +5 give 13, clamped to 10, so the
                // delta becomes 5 + (10 - 13) = 2. Delta -5 from Value 3 gives -2, clamped to 0,
                // so the delta becomes -3.
                int adjustedDelta = field_delta.Value + (clampedValue - actualValue);
                // A positive delta never turns into a decrease. With Value 12 already above a
                // maximum of 10 and delta +3, the adjusted delta is -2, which becomes 0, so the
                // value stays over the limit unchanged.
                field_delta = (field_delta.Value > 0 && adjustedDelta < 0) ? 0 : adjustedDelta;
            }

            // Rebuilds by name id when one is set, otherwise by numeric id.
            if (string.IsNullOrEmpty(model_name_id))
            {
                return UDModification.createUDModification(modelType, model_id.Value, field_name, field_value, field_delta);
            }
            return UDModification.createUDModification(modelType, model_name_id, field_name, field_value, field_delta);
        }
    }
}
