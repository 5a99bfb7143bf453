/*
 * Supplies quest models to the model-provider system and links them to the quests of the dialogue
 * database. A load takes every quest model from ModelsCollection, resolves parent names into
 * parent references, fills each model's SubQuests, and links models to database quests with the
 * same name. Models with no matching quest stay in unlinkedModels for LinkQuestAndUnlinkedModels,
 * which needs a load to have run first. Saves report success without storing anything.
 */
using System;
using System.Collections.Generic;
using DialogueExtensions;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class QuestModelsProvider : AbstractModelProvider
{
	private Dictionary<string, QuestModel> unlinkedModels;
	public void LinkQuestAndUnlinkedModels(List<Quest> quests)
	{
		QuestModel model;
		for (int index = 0; index < quests.Count; index++)
		{
			// Linked models are removed, so a second call with the same quests links nothing.
			if (unlinkedModels.TryGetValue(quests[index].Name, out model))
			{
				model.DatabaseRecord = quests[index];
				quests[index].questModel = model;
				unlinkedModels.Remove(quests[index].Name);
			}
		}

	}


	protected override void ProcessLoadRequest(ModelProviderLoadingRequest loadingRequest)
	{
		var models = new List<object>();
		var questModels = ModelsCollection.Instance.questModels;
		unlinkedModels = new Dictionary<string, QuestModel>();

		for (int i = 0; i < questModels.Count; i++)
		{
			models.Add(questModels[i]);
			// Dictionary.Add throws on a duplicate quest name, so names must be unique.
			unlinkedModels.Add(questModels[i].Name, questModels[i]);
		}

		DialogueDatabase database = DialogueManager.Instance.initialDatabase;

		foreach (var VARIABLE in unlinkedModels)
		{
			if (!string.IsNullOrEmpty(VARIABLE.Value.parentQuestName))
			{
				// Every model is scanned for the parent's name, giving quadratic cost.
				foreach (var model in unlinkedModels)
				{
					if (VARIABLE.Value.parentQuestName == model.Value.Name)
					{
						VARIABLE.Value.parentQuest = model.Value;
					}
				}
			}
		}

		var temp = new List<QuestModel>();

		foreach (var VARIABLE in unlinkedModels)
		{
			foreach (var qm in unlinkedModels)
			{
				// Children are found by reference, so SubQuests lists exactly the models whose
				// resolved parent is this one; temp is cleared before the next model.
				if (qm.Value.parentQuest == VARIABLE.Value)
				{
					temp.Add(qm.Value);
				}
			}
			VARIABLE.Value.SubQuests = temp.ToArray();
			temp.Clear();
		}
		
		foreach (Quest q in database.items)
		{
			QuestModel model;
			
			if (unlinkedModels.TryGetValue(q.Name, out model))
			{
				q.questModel = model;
				model.DatabaseRecord = q;
				// Only models linked here get fresh transition lists.
				q.questModel.childTransitions = new List<Transition>();
				q.questModel.parentTransitions = new List<Transition>();
				unlinkedModels.Remove(q.Name);
			}
		}

		Dictionary<Type, List<object>> dict = new Dictionary<Type, List<object>>();
		// All quest models are returned, linked or not.
		dict.Add(typeof(QuestModel), models);
		FinishLoadRequest(new ModelProvider_ModelsLoadingEventArgs(dict, loadingRequest.requestId));
	}

	protected override void ProcessSaveRequest(ModelProviderSavingRequest savingRequest)
	{
		FinishSaveRequest(new ModelProvider_ModelsSavingEventArgs(savingRequest.models, savingRequest.requestId, ModelProvider_ModelsSavingEventArgs.SavingResult.success));
	}

	protected override void ProcessDeleteRequest(ModelProviderDeletingRequest deletingRequest)
	{
		// A delete succeeds only when it asks to delete nothing.
		bool success = deletingRequest.models.Count == 0;
		FinishDeleteRequest(success);
	}
}


public class QuestModelSQliteStrategy : SQLiteModelProviderStrategy
{
	protected override string GetAdditionalColumns()
	{
		return "questCondition";
	}

	protected override string GetAdditionalValues(object model)
	{
		QuestModel m = (QuestModel) model;

		var returnString = new System.Text.StringBuilder();

		returnString.Append("'");
		// Single quotes are doubled for an SQL string literal, so the JSON a'b is written as
		// 'a''b'.
		returnString.Append(m.questCondition.ToJson().ToString().Replace("'", "''"));
		returnString.Append("'");

		return returnString.ToString();
	}

	protected override void SetAdditionalValues(DataRow row, object model)
	{
		// Null and DBNull cells leave the model's existing condition untouched.
		if (row["questCondition"] != null && row["questCondition"].GetType() != typeof(System.DBNull))
		{
			((QuestModel) model).questCondition.ParseJson(row["questCondition"].ToString());
		}
	}
}
