/*
 * Listens to the score manager's per-cell score and keeps one pooled label per cell position in a
 * dictionary. Further score at that cell goes into the same label until the label's destroy event
 * removes the entry.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.pool;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.inGame.scoreManager
{
    /// <summary>
    /// Shows the score given at a cell as a floating label from the pool; score given again at that
    /// cell while its label is still up is added to the same label.
    /// </summary>
    public class ScoreManagerView : MonoBehaviour
    {
        [SerializeField]
        protected ObjectPoolWrapper scoreLabelPool;

        private ScoreManager scoreManager;
        private Dictionary<CellPosition, ScoreLabel> labels = new Dictionary<CellPosition, ScoreLabel>();

        protected virtual void Start()
        {
            var inGameCycleController = (AbstractInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
            // Without a cycle controller or score manager, nothing is subscribed and no labels
            // appear.
            if (inGameCycleController == null || inGameCycleController.ScoreManager == null)
            {
                return;
            }
            scoreManager = inGameCycleController.ScoreManager;
            scoreManager.CellPositionScoreEvent += OnCellPositionScore;
        }

        protected virtual void OnDestroy()
        {
            if (scoreManager != null)
            {
                scoreManager.CellPositionScoreEvent -= OnCellPositionScore;
            }
        }

        private void OnCellPositionScore(CellPosition cellPos, int score)
        {
            createOrUpdateScoreLabel(cellPos, score);
        }

        protected virtual void createOrUpdateScoreLabel(CellPosition cellPos, int score, Color? color = null)
        {
            ScoreLabel label;
            if (labels.TryGetValue(cellPos, out label))
            {
                // Score arriving while a label is up is added to it: 20 then 20 at one cell gives
                // a scoreValue of 40.
                label.scoreValue += score;
                return;
            }
            if (scoreLabelPool == null)
            {
                return;
            }
            label = scoreLabelPool.getObject<ScoreLabel>();
            if (label == null)
            {
                return;
            }
            // The label is placed at the cell's position when it is created and is not moved by
            // later score.
            label.transform.position = cellPos.transform.position;
            // OnCellPositionScore passes no color, so such labels keep whatever color they come
            // with.
            if (color != null)
            {
                label.setColor(color.Value);
            }
            label.scoreValue = score;
            labels[cellPos] = label;
            label.onDestroyEvent += OnLabelDestroy;
        }

        private void OnLabelDestroy(ScoreLabel label)
        {
            label.onDestroyEvent -= OnLabelDestroy;
            // Labels are found by value with a linear search. The break right after Remove
            // matters, because continuing to enumerate a modified dictionary throws.
            foreach (KeyValuePair<CellPosition, ScoreLabel> pair in labels)
            {
                if (pair.Value == label)
                {
                    labels.Remove(pair.Key);
                    break;
                }
            }
        }
    }
}
