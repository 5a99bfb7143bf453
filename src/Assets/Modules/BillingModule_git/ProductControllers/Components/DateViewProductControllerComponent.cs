/*
 * Shows the product's "infinite_until" modification as date or duration text in each of a set of
 * UI labels. Awake records each label's starting text, run through Localization.Get when _localize
 * is set, as that label's template. On each product-model change from the controller,
 * UpdatePriceView finds the first "infinite_until" modification and writes
 * TimeSpanUtil.GetDateLabel output into every label, formatting it through the stored template
 * when _useTamplete is set. Labels are blanked when there is no product, no modification list, or
 * no such modification.
 */
using System.Collections.Generic;
using BillingModule;
using UnityEngine;
using Assets.modules.utils.DateUtils;

namespace Assets.modules.BillingModule_git.ProductControllers.Components
{
    public class DateViewProductControllerComponent : ProductControllerComponent
    {
        [SerializeField]
        private bool _useTamplete;

        [SerializeField]
        private bool _localize;

        [SerializeField]
        private List<UILabel> _dateLabels = new List<UILabel>();

        /// <summary>
        /// Index-aligned with _dateLabels: entry i is the template for label i. It is filled only
        /// in Awake.
        /// </summary>
        private List<string> _originalLabelTemplates = new List<string>();

        protected override void Awake()
        {
            base.Awake();
            for (int i = 0; i < _dateLabels.Count; i++)
            {
                // This runs before the base initialization coroutine (started by base.Awake)
                // yields and delivers the first model. So the templates capture the designer's
                // label text before any date overwrites it.
                _originalLabelTemplates.Add(_localize ? Localization.Get(_dateLabels[i].text) : _dateLabels[i].text);
            }
        }

        protected override void OnProductModelChanged(BaseProductController sender, ProductModel prevProductModel)
        {
            base.OnProductModelChanged(sender, prevProductModel);
            UpdatePriceView();
        }

        private void UpdatePriceView()
        {
            if (Product == null || Product.modifications == null)
            {
                SetEmptyLabels();
                return;
            }

            for (int i = 0; i < Product.modifications.Count; i++)
            {
                UDModification modification = Product.modifications[i];
                if (string.Equals(modification.field_name, "infinite_until"))
                {
                    // An explicit field_value wins. Otherwise field_delta must have a value, or
                    // reading .Value throws.
                    int utc = modification.field_value.HasValue ? modification.field_value.Value : modification.field_delta.Value;
                    for (int j = 0; j < _dateLabels.Count; j++)
                    {
                        if(!_useTamplete)
                        {
                            _dateLabels[j].text = TimeSpanUtil.GetDateLabel(utc, true);
                        }
                        else
                        {
                            // GetDateLabel passes the count as {0} and the unit as {1} to the
                            // template. For durations under an hour, only the "mm:ss" text is
                            // passed, as {0}.
                            _dateLabels[j].text = TimeSpanUtil.GetDateLabel(utc, true, _originalLabelTemplates[j]);
                        }
                    }
                    // Only the first matching modification is shown. Any later "infinite_until"
                    // entries are ignored.
                    return;
                }

            }

            SetEmptyLabels();
        }

        private void SetEmptyLabels()
        {
            for (int i = 0; i < _dateLabels.Count; i++)
            {
                _dateLabels[i].text = string.Empty;
            }
        }
    }
}
