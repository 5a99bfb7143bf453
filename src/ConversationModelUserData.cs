/*
 * Holds a per-conversation numeric state as user data attached to a conversation model, and builds
 * the modification applied when the conversation ends. The state field is registered in the
 * inherited fields dictionary under its own name, and CreateModificationsOnEnd targets that same
 * STATE key with value 1.
 */
using System.Collections.Generic;

[GEUserDataAttribute("modelId", "modelName")]
public class ConversationModelUserData : GEUserData
{
    public const string STATE = "state";

    private GEUDFieldNumeric _state;

    public ConversationModelUserData(GEModel conversationModel)
        : base(conversationModel)
    {
        _state = new GEUDFieldNumeric(STATE, 0, GEUDFieldNumeric.SyncStrategy.Max, 0, 1);
        fields.Add(_state.Name, _state);
    }

    public int state
    {
        get
        {
            return _state.Value;
        }
    }

    public ConversationModel convModel
    {
        get
        {
            // Direct cast, so this throws InvalidCastException if the wrapped model is not a
            // ConversationModel.
            return (ConversationModel)Model;
        }
    }

    /// <summary>
    /// The modification targets ConversationModel by this conversation's name and sets its state to 1.
    /// </summary>
    public List<UDModification> CreateModificationsOnEnd()
    {
        // Each call returns a new single-item list; reading convModel here relies on the cast
        // above.
        return new List<UDModification>()
        {
            UDModification.createUDModification(
                typeof(ConversationModel),
                convModel.Name,
                ConversationModelUserData.STATE,
                1)
        };
    }
}
