/*
 * Holds one ModelBank and notifies listeners whenever it is assigned. The handler receives the
 * provider and the old bank, and can read the new bank from the provider.
 */
using System;

using UnityEngine;

namespace Assets.scripts.inGame {
    public class ModelBankProvider : MonoBehaviour {

        /// <summary>
        /// first = changed ModelBankProvider, second = previous ModelBank
        /// </summary>
        public Action<ModelBankProvider, ModelBank> modelBankChangedEvent;

        #region private members

        ModelBank _modelBank;

        #endregion

        #region public members

        public ModelBank modelBank {
            get => _modelBank;
            set {
                // The old value is captured before it is overwritten, because the event needs it.
                var previousModelBank = _modelBank;
                _modelBank = value;
                // The event fires on every assignment, including when the same bank or null is
                // assigned again.
                if (modelBankChangedEvent != null) {
                    modelBankChangedEvent(this, previousModelBank);
                }
            }
        }

        #endregion
    }
}
