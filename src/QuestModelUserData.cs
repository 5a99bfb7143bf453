/*
 * Holds one quest's persisted user data as three numeric fields: state, startTime and seen. Each
 * field is registered in the base fields dictionary under its name constant. Stored state integers
 * are translated to and from QuestState through two lookup tables. The class builds modification
 * lists that change the state or seen field of the quest model it wraps.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;


[GEUserData("modelId", "modelName")]
public class QuestModelUserData : GEUserData
{
	public const string startTimeFieldName		= "startTime";
	public const string stateFieldName			= "state";
	public const string seenFieldName			= "seen";

	/// <summary>
	/// These byte codes appear in neither lookup table. A stored value such as 2 therefore reads
	/// back as QuestState.Failure.
	/// </summary>
	public const byte OLD_ACTIVE_STATE_IND		= 1; // old
	public const byte OLD_SUCCESS_STATE_IND		= 2; // old
	public const byte OLD_BUILDING_IN_PROCESS_STATE_IND = 3; // old
	public const byte OLD_READY_TO_BE_ABANDONED_STATE_IND = 6; // old
	public const byte OLD_ABANDONED_STATE_IND	= 7; // old

	// others are same as in QuestState type.
	public const int UNASSIGNED_STATE_IND		= 0; // QuestState.Unassigned
	public const int ACTIVE_STATE_IND			= 10; // QuestState.Active
	public const int CAN_BE_DONE_STATE_IND		= 15; // QuestState.CanBeDone
	public const int SUCCESS_STATE_IND			= 20; // QuestState.Success
	public const int BUILDING_IN_PROCESS_STATE_IND = 30; // QuestState.BuildingInProcess
	public const int FINAL_STATE_IND			= 40; // QuestState.FinalState
	public const int READY_TO_BE_ABANDONED_STATE_IND = 60; // QuestState.ReadyToBeAbandoned
	public const int ABANDONED_STATE_IND		= 70; // QuestState.Abandoned

	/// <summary>
	/// This table and IntToQuestState are exact inverses, so adding a state means editing both. For
	/// example, Success maps to 20 and 20 maps back to Success.
	/// </summary>
	public static readonly Dictionary<QuestState, int> QuestStateToInt = new Dictionary<QuestState, int>
	{
		{QuestState.Unassigned, UNASSIGNED_STATE_IND},
		{QuestState.Active, ACTIVE_STATE_IND},
		{QuestState.CanBeDone, CAN_BE_DONE_STATE_IND},
		{QuestState.Success, SUCCESS_STATE_IND},
		{QuestState.BuildingInProcess, BUILDING_IN_PROCESS_STATE_IND},
		{QuestState.FinalState, FINAL_STATE_IND},
		{QuestState.ReadyToBeAbandoned, READY_TO_BE_ABANDONED_STATE_IND},
		{QuestState.Abandoned, ABANDONED_STATE_IND}
	};

	public static readonly Dictionary<int, QuestState> IntToQuestState = new Dictionary<int, QuestState>
	{
		{UNASSIGNED_STATE_IND, QuestState.Unassigned},
		{ACTIVE_STATE_IND, QuestState.Active},
		{CAN_BE_DONE_STATE_IND, QuestState.CanBeDone},
		{SUCCESS_STATE_IND, QuestState.Success},
		{BUILDING_IN_PROCESS_STATE_IND, QuestState.BuildingInProcess},
		{FINAL_STATE_IND, QuestState.FinalState},
		{READY_TO_BE_ABANDONED_STATE_IND, QuestState.ReadyToBeAbandoned},
		{ABANDONED_STATE_IND, QuestState.Abandoned}
	};

	/// <summary>
	/// Contains every mapped state except Unassigned.
	/// </summary>
	public static HashSet<int> significantStates = new HashSet<int>
	{
		ACTIVE_STATE_IND,
		CAN_BE_DONE_STATE_IND,
		SUCCESS_STATE_IND,
		BUILDING_IN_PROCESS_STATE_IND,
		FINAL_STATE_IND,
		READY_TO_BE_ABANDONED_STATE_IND,
		ABANDONED_STATE_IND
	};

	/// <summary>
	/// Values of the seen field.
	/// </summary>
	public enum SeenState
	{
		NOT_SEEN = 0,
		FIRST_SEEN = 1
	}

	// our fields
	private GEUDFieldNumeric _state;
	private GEUDFieldNumeric _seen;
	private GEUDFieldNumeric _startTime;

	public QuestModelUserData (GEModel questModel)
	: base (questModel)
	{
		// All three fields use SyncStrategy.Max with bounds 0 to int.MaxValue. State starts at
		// UNASSIGNED_STATE_IND (0).
		_state					= new GEUDFieldNumeric (stateFieldName,
			UNASSIGNED_STATE_IND, GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add (_state.Name, _state);

		_startTime				= new GEUDFieldNumeric (startTimeFieldName,
			-1, GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add (_startTime.Name, _startTime);

		_seen					= new GEUDFieldNumeric (seenFieldName, 0,
			GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add (_seen.Name, _seen);
	}

	public int state
	{
		get
		{
			return _state.Value;
		}
	}


	public int seen
	{
		get
		{
			return _seen.Value;
		}
	}


	public QuestState QuestState
	{
		get
		{
			// Any stored integer missing from the table, including the old codes, yields
			// QuestState.Failure. Failure has no integer of its own.
			if (!IntToQuestState.ContainsKey (state))
			{
				return QuestState.Failure;
			}

			return IntToQuestState [state];
		}
	}

	public int startTime
	{
		get {
			return _startTime.Value;
		}
	}

	public QuestModel quest
	{
		get
		{
			// The cast throws InvalidCastException if the wrapped model is not a QuestModel.
			return (QuestModel)Model;
		}
	}

	public event Action<int> stateChangedEvent;
	public event Action<int> QuestStartedEvent;

	public List<UDModification> CreateQuestStateModifications (QuestState questState)
	{
		// For example, QuestState.Success produces one modification that sets "state" to 20 on
		// this quest's name. Unmapped states such as Failure log an error and return null, which
		// callers must handle.
		if (QuestStateToInt.ContainsKey (questState))
		{
			return new List<UDModification> {UDModification.createUDModification (typeof(QuestModel), quest.Name, 
				stateFieldName, QuestStateToInt [questState])};
		}
		else
		{
			DebugConsole.Log ("Unsupported quest state: " + questState.ToString (), LogType.Error, true);
			return null;
		}
	}


	public List<UDModification> CreateQuestSeenModification (int val)
	{
		// The value is passed through unchecked. SeenState.FIRST_SEEN corresponds to 1.
		return new List<UDModification> {UDModification.createUDModification (typeof(QuestModel), quest.Name, 
			seenFieldName, val)};
	}
}
