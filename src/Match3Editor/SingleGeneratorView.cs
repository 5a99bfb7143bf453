/*
 * Editor panel for one generator cell. SetupView shows its column and row, its gravity icon, its
 * sector toggles and one probability row per element. The properties read the user's edits back
 * out as a sector list and per-element dictionaries. Rows live in probabilityViews, keyed by
 * element name. AddNewElement and RemoveElement change that set and raise ElementAdded or
 * ElementRemoved, and each row's delete button goes through the same removal. Normalize and
 * SetToDefault rewrite the probability fields in place.
 */
using Assets.Scripts.Utils.MVVMUtils;
using Assets.scripts.Match3Editor.InGameEditor4;
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using UnityEngine;
using Assets.modules.Toast;
namespace Match3Editor
{
    public class SingleGeneratorView : MonoBehaviour
    {
        public event System.Action<SingleGeneratorProbabilityView> ElementAdded;
        public event System.Action<SingleGeneratorProbabilityView> ElementRemoved;

        public UILabel positionLabel;
        public GameObject gravityDirectionIconParent;
        public SingleGeneratorProbabilityView baseProbabilityView;
        public UITable probabilitiesTable;

        public UIToggle baseSectorToggle;
        public UITable sectorTogglesTable;

        /// <summary>
        /// Icons by element name, used when rows are created; before SetupView this is null and
        /// rows get no icon.
        /// </summary>
        Dictionary<string, ElementLayout> allowedLayouts;

        /// <summary>
        /// Maps each sector id to its toggle, filled from the MultiGridEditor's current sectors.
        /// </summary>
        Dictionary<int, UIToggle> sectorToggles = new Dictionary<int, UIToggle>();
        Dictionary<string, SingleGeneratorProbabilityView> probabilityViews = new Dictionary<string, SingleGeneratorProbabilityView>();
        bool showDeleteButton = true;

        public List<int> Sectors {
            get {
                var result = new List<int>();
                foreach (var sectorPair in sectorToggles) {
                    if (sectorPair.Value.value)
                        result.Add(sectorPair.Key);
                }
                return result;
            }
        }
        public Dictionary<string, float> Probabilities {
            get {
                var result = new Dictionary<string, float>();
                foreach (var probPair in probabilityViews) {
                    float prob = probPair.Value.Probability;
                    // Only positive probabilities are kept, so zero, negative, unparsable (read as
                    // 0) and NaN values are dropped; MaxOnGrid below keeps every row.
                    if(prob > 0) {
                        result[probPair.Key] = prob;
                    }
                }
                return result;
            }
        }
        public Dictionary<string, int> MaxOnGrid {
            get {
                var result = new Dictionary<string, int>();
                foreach (var probPair in probabilityViews) {
                    result[probPair.Key] = probPair.Value.MaxOnGrid;
                }
                return result;
            }
        }
        public Dictionary<string, Vector2> ViewPositions {
            get {
                var result = new Dictionary<string, Vector2>();
                foreach (var probPair in probabilityViews) {
                    // The world position of each row, with z dropped by the Vector3 to Vector2
                    // conversion.
                    result[probPair.Key] = probPair.Value.transform.position;
                }
                return result;
            }
        }

        public void SetupView(Dictionary<string, ElementLayout> allowedLayouts, SingleGeneratorSettings currentGeneratorSettings, GameObject gravDirIcon, Dictionary<string, int> maxOnGrid, bool showDeleteButton)
        {
            // These two must be set before SetProbabilities, because AddProbabilityView reads both
            // for every row.
            this.allowedLayouts = allowedLayouts;
            this.showDeleteButton = showDeleteButton;
            SetPosition(currentGeneratorSettings.c, currentGeneratorSettings.r);
            SetGravityDirection(gravDirIcon);
            SetSectors(currentGeneratorSettings.sectors);
            SetProbabilities(currentGeneratorSettings.probs, maxOnGrid);
        }
        public void AddNewElement(string elementName, int maxOnGrid)
        {
            // A new element starts at probability 0, so it stays out of Probabilities until given
            // a positive value. A name already present makes probabilityViews.Add throw, so
            // callers can check ContainsElement first.
            AddProbabilityView(elementName, 0f, maxOnGrid);
            probabilitiesTable.Reposition();
        }
        public void RemoveElement(string elementName)
        {
            RemoveProbabilityView(elementName);
            probabilitiesTable.Reposition();
        }
        public bool ContainsElement(string elementName)
        {
            return probabilityViews.ContainsKey(elementName);
        }

        public void Normalize()
        {
            float sum = 0f;
            foreach (var probView in probabilityViews.Values) {
                // Example: fields 1, 1 and 2 sum to 4 and become 0.25, 0.25 and 0.50. If every
                // field is 0, each quotient is NaN, which the Probability setter ignores, so the
                // fields stay unchanged.
                sum += probView.Probability;
            }
            foreach (var probView in probabilityViews.Values) {
                probView.Probability = probView.Probability / sum;
            }
        }
        public void SetToDefault()
        {
            foreach (var probView in probabilityViews.Values) {
                // Each row gets an equal share, so 3 rows each show 0.33; with no rows the loop
                // does nothing.
                probView.Probability = 1f / probabilityViews.Count;
            }
        }

        void SetPosition(int c, int r)
        {
            if (positionLabel == null) {
                return;
            }
            positionLabel.text = string.Format("({0};{1})", c, r);
        }
        void SetGravityDirection(GameObject gravDirIcon)
        {
            if (gravityDirectionIconParent == null || gravDirIcon == null)
                return;

            NGUITools.AddChild(gravityDirectionIconParent, gravDirIcon);
        }
        void SetSectors(List<int> sectors)
        {
            if (sectorTogglesTable == null|| baseSectorToggle == null)
                return;

            // Sector toggles are built from the sectors the MultiGridEditor has now; without one,
            // no sectors are shown. It may sit on a closed tab, so inactive objects are searched too.
            var multiGridEditors = Resources.FindObjectsOfTypeAll<MultiGridEditor>();
            // Only the first editor found is used.
            var multiGridEditor = multiGridEditors.Length > 0 ? multiGridEditors[0] : null;
            if(multiGridEditor == null) {
                Toast.Log("Failed to get MultiGridEditor", Toast.LogLevel.Error, 4);
                return;
            }
            var currentSectors = multiGridEditor.CurrentSectorIDs;
            for(int i = 0; i < currentSectors.Count; ++i) {
                var go = NGUITools.AddChild(sectorTogglesTable.gameObject, baseSectorToggle.gameObject);
                go.SetActive(true);
                var sectorToggle = go.GetComponent<UIToggle>();
                var label = sectorToggle.GetComponentInChildren<UILabel>();
                // The label shows the sector id in its color from sectorColorsByID, wrapped in an
                // NGUI color tag. A repeated id in CurrentSectorIDs would make sectorToggles.Add
                // throw.
                label.text = string.Format("[{0}]{1}[-]", ColorUtility.ToHtmlStringRGB(MultiGridEditor.sectorColorsByID[currentSectors[i]]), currentSectors[i]);
                sectorToggles.Add(currentSectors[i], sectorToggle);
            }
            // Saved sectors are checked only after all toggles exist. A saved id the editor no
            // longer has is reported by toast and no longer appears in Sectors.
            for(int i = 0; i < sectors.Count; ++i) {
                if (sectorToggles.ContainsKey(sectors[i]))
                    sectorToggles[sectors[i]].value = true;
                else
                    Toast.Log("Sector " + sectors[i] + " is missing", Toast.LogLevel.Error, 4);
            }
            sectorTogglesTable.Reposition();
        }
        void SetProbabilities(Dictionary<string, float> probabilities, Dictionary<string, int> maxOnGrid)
        {
            foreach (var probPair in probabilities) {
                // Max-on-grid for each row is int.MinValue when maxOnGrid is null, which hides the
                // field; it is -1 when the dictionary lacks this key; otherwise it is the stored
                // limit.
                AddProbabilityView(probPair.Key, probPair.Value, maxOnGrid == null ? int.MinValue : (maxOnGrid.ContainsKey(probPair.Key) ? maxOnGrid[probPair.Key] : -1));
            }

            probabilitiesTable.Reposition();
        }
        void AddProbabilityView(string elementName, float probability, int maxOnGrid)
        {
            var go = NGUITools.AddChild(probabilitiesTable.gameObject, baseProbabilityView.gameObject);
            go.SetActive(true);
            var probabilityView = go.GetComponent<SingleGeneratorProbabilityView>();
            // An element without a known layout still gets a row, just with no icon.
            if (allowedLayouts != null && allowedLayouts.ContainsKey(elementName))
                probabilityView.SetProbabilityView(elementName, allowedLayouts[elementName], probability, maxOnGrid, showDeleteButton);
            else
                probabilityView.SetProbabilityView(elementName, null, probability,maxOnGrid, showDeleteButton);
            probabilityView.DeleteButtonClicked += OnProbabilityViewDeleteButtonClicked;

            probabilityViews.Add(elementName, probabilityView);

            // ElementAdded is raised after the row is registered, so listeners already see it
            // through ContainsElement.
            if(ElementAdded != null)
                ElementAdded(probabilityView);
        }
        void OnProbabilityViewDeleteButtonClicked(SingleGeneratorProbabilityView probView)
        {
            RemoveProbabilityView(probView.elementName);
            probabilitiesTable.Reposition();
        }
        void RemoveProbabilityView(string elementName)
        {
            // elementName must be present, otherwise the indexer throws.
            var probView = probabilityViews[elementName];
            probView.DeleteButtonClicked -= OnProbabilityViewDeleteButtonClicked;
            probabilityViews.Remove(elementName);

            // ElementRemoved fires before the row is hidden and destroyed, so listeners still get
            // a live object. SetActive(false) hides the row at once, while Destroy completes later
            // in the frame.
            if (ElementRemoved != null)
                ElementRemoved(probView);

            probView.gameObject.SetActive(false);
            GameObject.Destroy(probView.gameObject);
        }

        void OnDestroy()
        {
            foreach (var probView in probabilityViews.Values) {
                // The null check skips rows that Unity has already destroyed.
                if(probView != null)
                    probView.DeleteButtonClicked -= OnProbabilityViewDeleteButtonClicked;
            }
        }
    }
}
