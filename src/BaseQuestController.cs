using PixelCrushers.DialogueSystem;

/// <summary>
/// What the quest log, the iso field and the sequencer commands ask of the quest controller. The
/// loader registers the game's QuestController, which is found under this type as well.
/// </summary>
public abstract class BaseQuestController
{
	/// <summary>
	/// Whether the quest can be completed now (its content is there).
	/// </summary>
	public abstract bool IsAbleToComplete(Quest quest);

	public abstract bool IsAbleToComplete(string name);

	/// <summary>
	/// Completes the quest, paying what it requires; false if it cannot be completed.
	/// </summary>
	public abstract bool MakeQuest(string name);

	public abstract bool MakeQuest(Item item);

	public abstract void AbandonQuest(string name);

	/// <summary>
	/// Runs the actions of the active quests once the iso field is ready.
	/// </summary>
	public abstract void MakeActivActions();

	public abstract void ConversationEnd(string name);
}
