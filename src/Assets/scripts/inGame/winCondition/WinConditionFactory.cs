using UnityEngine;

namespace Assets.scripts.inGame.blockOnFieldViews.winConditions
{
    /// <summary>
    /// Makes the win conditions of one type (the model's type name) from its prefab, under its
    /// parent.
    /// </summary>
    public class WinConditionFactory : MonoBehaviour
    {
        [SerializeField]
        private string _winConditionType;

        [SerializeField]
        public GameObject _winConditionPrefab;

        [SerializeField]
        public Transform _winConditionParent;

        public string WinConditionType
        {
            get { return _winConditionType; }
        }

        public virtual WinCondition CreateWinCondition(WinConditionModel winConditionModel)
        {
            WinCondition winCondition = NGUITools.AddChild(_winConditionParent.gameObject, _winConditionPrefab).GetComponent<WinCondition>();
            winCondition.SetWinConditionModel(winConditionModel);
            return winCondition;
        }
    }
}
