using System;

/// <summary>
/// Base of the dialogue database models kept in ModelsCollection (quests, conversations, the links
/// between them and the transitions between quests). They are game models found by name, like
/// the other GEModels.
/// </summary>
[Serializable]
public class DialogueModel : GEModel
{
	public DialogueModel(int id, string name) : base(id, name)
	{
	}

	/// <summary>
	/// Whether another model holds the same values. Here: a model of the same type with the same
	/// name; subclasses compare what makes them alike.
	/// </summary>
	public virtual bool AreValuesEqual(DialogueModel anotherModel)
	{
		if (anotherModel == null || anotherModel.GetType() != GetType())
		{
			return false;
		}

		return Name == anotherModel.Name;
	}
}
