/*
 * Builds one win-condition icon, with its amount and localized name, by cloning this object under
 * a given parent. The clone carries the labels that were set on the template just before cloning.
 * The element's view comes from the block factory, or from the cell factory when no block matches.
 */
using UnityEngine;
using Assets.scripts.inGame;
using Assets.scripts.inGame.gridElement.blocks.view;
using Assets.scripts.inGame.gridElement.cells.view;

public class LobbyWinConditionView : MonoBehaviour
{
    [Header("Фабрики")]
    [SerializeField]
    private BlockViewFactoryController blockViewFactory;
    [SerializeField]
    private CellViewFactoryController cellViewFactory;
    [SerializeField][Header("Лейбел количества")]
    private UILabel amountLabel;
    [SerializeField][Header("Лейбел названия")]

    private UILabel elementNameLabel;
    [SerializeField][Header("Позиция вьюшки")]

    private Transform elementPos;


    /// <summary>
    /// Call this on a template instance: the labels are written to this object and copied into the
    /// clone. An amount of 0 shows no number. Returns null when neither factory knows the type.
    /// </summary>
    public GameObject CreateView(string type,int amount,GameObject parent)
    {
        amountLabel.text = amount.ToString();
        elementNameLabel.text = string.Empty;
        elementNameLabel.text= Localization.Get("get_target_"+type);
        if (amount == 0)
            amountLabel.text = string.Empty;
        var go = NGUITools.AddChild(parent, gameObject);
        var component = go.GetComponent<LobbyWinConditionView>();
        BlockView element = blockViewFactory.createBlockView(type);
        if (element == null)
        {
            CellView cellElement= cellViewFactory.createCellView(type);
            if (cellElement == null)
            {
                Debug.LogError(string.Format("LobbyWinConditionView has not {0}!", type));
                return null;
            }
            // The element is attached to the clone's elementPos, not the template's, reset to its
            // origin at unit scale, and moved to the parent's layer.
            cellElement.transform.parent = component.elementPos;
            cellElement.transform.localPosition = Vector3.zero;
            cellElement.transform.localScale = Vector3.one;
            cellElement.transform.MoveToLayer(parent.gameObject.layer);
            return go;

        }
        else
        {
            element.transform.parent = component.elementPos;
            element.transform.localPosition = Vector3.zero;
            element.transform.localScale = Vector3.one;
            element.transform.MoveToLayer(parent.gameObject.layer);
            return go;
        }

    }
}
