/*
 * Shows an animated pointer for a tutorial hint blob, choosing the gesture from the shape of the
 * hint's InGameHintModel. OnBeginDisplay matches the unlocked cells and unlocked skills against a
 * fixed set of cases. It turns them into world positions through GetCellPos, GetCellPosPos and
 * GetBoostButtonPos, and hands these to a HintPointer picked by GetFingerHint. That pointer stays
 * in currentFinger until OnFinishDisplay hides it, so each display should be followed by a finish
 * before the next one.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.blob.concreteBlob;
using Assets.scripts.inGame.grid;
using Assets.scripts.inGame.InGameCycleController;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents
{
    [AddComponentMenu("Blobs/Components/Finger")]
    [RequireComponent(typeof(InGameHintBlob))]
    public class FingerInGameHintBlobComponent : BlobComponent
    {
        /// <summary>
        /// Pointer used when the gesture starts on the left half of the screen; leftFinger is used
        /// for the right half (see GetFingerHint).
        /// </summary>
        [SerializeField] private HintPointer defaultFinger;
        [SerializeField] private HintPointer leftFinger;
        /// <summary>
        /// Fallback click targets for hints that match none of the cell/skill cases; the first one
        /// active in the hierarchy wins, otherwise the first entry.
        /// </summary>
        [SerializeField] private Transform[] defaultClickPos;

        /// <summary>
        /// Pointer returned by the last GetFingerHint call; OnFinishDisplay clears it only when
        /// that pointer reports IsShown.
        /// </summary>
        private HintPointer currentFinger;

        /// <summary>
        /// Looked up through SceneComponentProvider on every access, so each helper below reads the
        /// current controller's Grid and BoostController.
        /// </summary>
        protected AbstractInGameCycleController inGameCycleController
        {
            get { return (ShuffleInGameCycleController)SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)); }
        }

        protected override void OnBeginDisplay(Blob sender)
        {
            base.OnBeginDisplay(sender);

            InGameHintBlob hintBlob = (InGameHintBlob)sender;
            InGameHintModel hint = hintBlob.inGameHintModel;

            // Every case needs both LockGrid and LockSkills. This one is a single unlocked skill
            // with no cells, shown as a click on its boost button. UnlockedSkillNames builds a new
            // list on each read.
            if (hint.LockGrid && hint.UnlockedCellPosColumns.Count <= 0 && hint.LockSkills && hint.UnlockedSkillNames.Count == 1)
            {
                Vector3? buttonPos = GetBoostButtonPos(hint, 0);
                if (buttonPos != null)
                {
                    GetFingerHint(buttonPos.Value).ShowClick(buttonPos.Value, true);
                }
            }
            else if (hint.LockGrid && hint.UnlockedCellPosColumns.Count == 1 && hint.LockSkills && hint.UnlockedSkillNames.Count <= 0)
            {
                Vector3? cellPosPos = GetCellPosPos(hint, 0);
                if (cellPosPos != null)
                {
                    GetFingerHint(cellPosPos.Value).ShowClick(cellPosPos.Value, false);
                }
            }
            else if (hint.LockGrid && hint.UnlockedCellPosColumns.Count == 2 && hint.LockSkills && hint.UnlockedSkillNames.Count <= 0)
            {
                CellPosition src = GetCellPos(hint, 0);
                CellPosition target = GetCellPos(hint, 1);
                // Two unlocked cells become a drag. If the first pair has row 0, the ends are
                // swapped: columns [2,2] and rows [0,1] give a drag from (2,1) to (2,0).
                if (hint.UnlockedCellPosRows[0] == 0)
                {
                    CellPosition temp = src;
                    src = target;
                    target = temp;
                }

                if (src != null && target != null)
                {
                    GetFingerHint(src.transform.position).ShowDrag(src, target, false, false);
                }
            }
            else if (hint.LockGrid && hint.UnlockedCellPosColumns.Count == 1 && hint.LockSkills && hint.UnlockedSkillNames.Count == 1)
            {
                Vector3? cellPos = GetCellPosPos(hint, 0);
                Vector3? buttonPos = GetBoostButtonPos(hint, 0);
                if (cellPos != null && buttonPos != null)
                {
                    GetFingerHint(buttonPos.Value).ShowClickAndClick(buttonPos.Value, cellPos.Value, true, false);
                }
            }
            else if (hint.LockGrid && hint.UnlockedCellPosColumns.Count > 1 && hint.LockSkills && hint.UnlockedSkillNames.Count == 1)
            {
                // Several cells plus one skill. Cells that do not resolve on the grid are skipped,
                // and the pointer is shown only if at least one cell resolved and the button was
                // found.
                List<Vector3> cellPositions = new List<Vector3>();
                for (int i = 0; i < hint.UnlockedCellPosColumns.Count; i++)
                {
                    Vector3? pos = GetCellPosPos(hint, i);
                    if (pos == null)
                    {
                        continue;
                    }
                    cellPositions.Add(pos.Value);
                }

                Vector3? buttonPos = GetBoostButtonPos(hint, 0);
                if (cellPositions.Count > 0 && buttonPos != null)
                {
                    GetFingerHint(buttonPos.Value).ShowClicks(buttonPos.Value, cellPositions, true, false);
                }
            }
            else if (defaultClickPos != null && defaultClickPos.Length > 0)
            {
                Transform clickPos = defaultClickPos[0];

                for (int i = 0; i < defaultClickPos.Length; i++)
                {
                    if (defaultClickPos[i].gameObject.activeInHierarchy)
                    {
                        clickPos = defaultClickPos[i];
                        break;
                    }
                }

                GetFingerHint(clickPos.position).ShowClick(clickPos.position, true);
            }
        }

        protected override void OnFinishDisplay(Blob sender)
        {
            base.OnFinishDisplay(sender);

            // If the pointer is not shown, currentFinger stays set and the next GetFingerHint logs
            // its warning.
            if(this.currentFinger != null && currentFinger.IsShown)
            {
                currentFinger.Hide();
                currentFinger.gameObject.SetActive(false);
                currentFinger = null;
            }
        }

        /// <summary>
        /// Resolves the index-th unlocked cell; index must be valid for both UnlockedCellPosColumns
        /// and UnlockedCellPosRows.
        /// </summary>
        private CellPosition GetCellPos(InGameHintModel hintModel, int index)
        {
            int column = hintModel.UnlockedCellPosColumns[index];
            int row = hintModel.UnlockedCellPosRows[index];

            CellPosition cellPos = inGameCycleController.Grid.GlobalGetCellPositionForced(column, row);
            if (cellPos != null)
            {
                return cellPos;
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetCellPos, but returns the cell's world position, or null when the grid
        /// has no cell there.
        /// </summary>
        private Vector3? GetCellPosPos(InGameHintModel hintModel, int index)
        {
            int column = hintModel.UnlockedCellPosColumns[index];
            int row = hintModel.UnlockedCellPosRows[index];

            CellPosition cellPos = inGameCycleController.Grid.GlobalGetCellPositionForced(column, row);
            if (cellPos != null)
            {
                return cellPos.transform.position;
            }

            return null;
        }

        /// <summary>
        /// Finds the button whose boost skill name matches the index-th unlocked skill, in
        /// buttonMap enumeration order. Entries with a null boost, skill or button are skipped, and
        /// null is returned when nothing matches.
        /// </summary>
        protected virtual Vector3? GetBoostButtonPos(InGameHintModel hintModel, int index)
        {
            string name = hintModel.UnlockedSkillNames[index];
            Dictionary<UIButton, Boost> buttonMap = inGameCycleController.BoostController.buttonMap;
            foreach (KeyValuePair<UIButton, Boost> kvp in buttonMap)
            {
                Boost curBoost = kvp.Value;
                UIButton curUIButton = kvp.Key;

                if (curBoost == null || curBoost.skill == null || curUIButton == null)
                {
                    continue;
                }

                if (string.Equals(curBoost.skill.Name, name))
                {
                    return curUIButton.transform.position;
                }
            }

            return null;
        }

        private HintPointer GetFingerHint(Vector3 srcPos)
        {
            if (currentFinger != null)
            {
                Debug.LogWarning("Last used finger wasnt disposed");
            }

            // Viewport x runs from 0 to 1 across the main camera, so a source at x 0.7 gets
            // leftFinger and one at 0.3 gets defaultFinger.
            currentFinger = Camera.main.WorldToViewportPoint(srcPos).x > 0.5f ? leftFinger : defaultFinger;
            if (currentFinger == null)
            {
                currentFinger = leftFinger != null ? leftFinger : defaultFinger;
            }

            // When the chosen finger is unassigned in the inspector, the other one is used.
            if (currentFinger != null)
            {
                currentFinger.gameObject.SetActive(true);
            }
            return currentFinger;
        }
    }
}
