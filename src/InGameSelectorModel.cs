using System;
using Assets.modules.GEManager.geModelManager.defaultModels;
using Assets.scripts.inGame;

/// <summary>
/// One variant (adaptation) of a level's board: the board is chosen for the player when the
/// selector's condition holds (a focus group, the level already completed or failed, a recent
/// purchase). Its name is the name of the board row in the inGameModels table.
/// </summary>
public class InGameSelectorModel : GEModel
{
	public enum ConditionType
	{
		focusGroup,
		levelCompleted,
		levelFailed,
		anythingBought,
	}

	private int _levelId;
	private ConditionType _condition;
	private int _conditionArgs;
	private InGameModel inGame;
	private LobbyData lobbyData;

	public LvlModel _Level;

	public InGameSelectorModel(int id, string name)
		: base(id, name)
	{
		_levelId = -1;
		lobbyData = new LobbyData();
	}

	/// <summary>
	/// The raw id may be set only while no level is linked; once linked, the id comes from the level.
	/// </summary>
	[ModelFieldAttribute("level_id")]
	public int LevelId
	{
		set
		{
			if (Level != null)
			{
				throw new Exception(string.Empty); // "Use Or LevelId = -1 or Level = null"
			}

			if (_levelId == value)
				return;

			_levelId = value;
			status = GEMStatus.Modified;
		}
		get { return (Level != null) ? Level.Id : _levelId; }
	}

	public LvlModel Level
	{
		set
		{
			if (_Level == value)
				return;

			_Level = value;
			status = GEMStatus.Modified;
		}
		get { return _Level; }
	}

	[ModelFieldAttribute("condition")]
	public ConditionType Condition
	{
		set
		{
			if (_condition == value)
				return;

			_condition = value;
			status = GEMStatus.Modified;
		}
		get { return _condition; }
	}

	/// <summary>
	/// The condition's argument: the focus group id, or the number of failures.
	/// </summary>
	[ModelFieldAttribute("condition_args")]
	public int ConditionArgs
	{
		set
		{
			if (_conditionArgs == value)
				return;

			_conditionArgs = value;
			status = GEMStatus.Modified;
		}
		get { return _conditionArgs; }
	}

	/// <summary>
	/// The condition as the editor writes it, e.g. "focusGroup_3"; an argument of 0 is left out.
	/// </summary>
	public string ConditionStr
	{
		get { return ConditionArgs != 0 ? Condition + "_" + ConditionArgs : Condition.ToString(); }
		set
		{
			string[] parts = value.Split('_');
			Condition = (ConditionType)Enum.Parse(typeof(ConditionType), parts[0]);
			ConditionArgs = parts.Length > 1 ? int.Parse(parts[1]) : 0;
		}
	}

	/// <summary>
	/// The focus group the variant is made for, or -1 when its condition is not a focus group.
	/// </summary>
	public int GetFocusGroupID()
	{
		return Condition == ConditionType.focusGroup ? ConditionArgs : -1;
	}

	public InGameModel InGame
	{
		set
		{
			if (inGame == value)
				return;

			inGame = value;
			status = GEMStatus.Modified;

			if (inGame != null)
			{
				inGame.Id = Id;
				inGame.Name = Name;
			}
		}
		get { return inGame; }
	}

	public LobbyData LobbyData
	{
		set
		{
			if (lobbyData == value)
				return;

			lobbyData = value;
			status = GEMStatus.Modified;
		}
		get { return lobbyData; }
	}

	public string LobbyDataString
	{
		get { return lobbyData.ToJson().ToString(); }
		set
		{
			lobbyData.ParseJson(value);
			status = GEMStatus.Modified;
		}
	}
}
