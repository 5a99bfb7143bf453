/*
 * Holds a player's state for one resource as named numeric fields in the base fields collection:
 * count, max, infinite_until, modified_at, restore period, restore step, incremental max and last
 * restore start time. Factory methods turn game actions into lists of UDModification, and most of
 * them append a last_restore_start_time entry when the change opens a restore cycle. SetIntValue
 * keeps modified_at in step with count changes, drops reductions while infinite and turns an
 * infinite_until delta into an absolute end time. Field change events reach the public events
 * through jumpers queued on InGThreadReturner.
 */
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.modules.utils;
using System;
using System.Collections.Generic;
using UnityEngine;

[GEUserDataAttribute("modelId", "modelName")]
public class ResourceUserData : GEUserData
{
	public const string valueFieldName = "count";
	public const string maxValueFieldName = "max";
	public const string infiniteUntilFieldName = "infinite_until";
	public const string lastChangeValueTimeFieldName = "modified_at";
	public const string restorePeriodFieldName = "increment_seconds";
	public const string restoreDeltaValueFieldName = "increment";
	public const string incrementalMaxValueFieldName = "incremental_max";
	public const string lastRestoreStartTimeFieldName = "last_restore_start_time";

	private GEUDFieldNumeric ValueField;
	private GEUDFieldNumeric MaxValueField;
	private GEUDFieldNumeric InfiniteUntilField;
	private GEUDFieldNumeric LastChangeValueTimeField;
	private GEUDFieldNumeric RestorePeriodField;
	private GEUDFieldNumeric RestoreDeltaValueField;
	private GEUDFieldNumeric IncrementalMaxValueField;
	private GEUDFieldNumeric LastRestoreStartTimeValueField;

	public ResourceUserData(ResourceModel resource) : base(resource)
	{
		
		// The count starts at 0 and is bounded by 0 and the model's default maximum.
		// OnMaxValueChangedEvent later moves that upper bound to follow the max field.
		this.ValueField = new GEUDFieldNumeric(valueFieldName, 0, GEUDFieldNumeric.SyncStrategy.Delta, 0, resource.DefaultMaxValue);
		fields.Add(this.ValueField.Name, this.ValueField);

		this.MaxValueField = new GEUDFieldNumeric(maxValueFieldName, resource.DefaultMaxValue, GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add(this.MaxValueField.Name, this.MaxValueField);

		this.InfiniteUntilField = new GEUDFieldNumeric(infiniteUntilFieldName, 0, GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add(this.InfiniteUntilField.Name, this.InfiniteUntilField);

		// modified_at starts at the creation time, so CheckForTimeTravel sees no future timestamp
		// on a fresh object.
		this.LastChangeValueTimeField = new GEUDFieldNumeric(lastChangeValueTimeFieldName, TimeUtils.GetUnixTimeStamp(), GEUDFieldNumeric.SyncStrategy.LastChange, 0, int.MaxValue);
		fields.Add(this.LastChangeValueTimeField.Name, this.LastChangeValueTimeField);

		this.RestorePeriodField = new GEUDFieldNumeric(restorePeriodFieldName, resource.DefaultRestorePeriod, GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add(this.RestorePeriodField.Name, this.RestorePeriodField);

		this.RestoreDeltaValueField = new GEUDFieldNumeric(restoreDeltaValueFieldName, resource.DefaultRestoreDeltaValue, GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add(this.RestoreDeltaValueField.Name, this.RestoreDeltaValueField);

		this.IncrementalMaxValueField = new GEUDFieldNumeric(incrementalMaxValueFieldName, resource.DefaultIncrementalMaxValue, GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add(this.IncrementalMaxValueField.Name, this.IncrementalMaxValueField);

		this.LastRestoreStartTimeValueField = new GEUDFieldNumeric(lastRestoreStartTimeFieldName, 0, GEUDFieldNumeric.SyncStrategy.Max, 0, int.MaxValue);
		fields.Add(this.LastRestoreStartTimeValueField.Name, this.LastRestoreStartTimeValueField);

		// Must follow the field creation above, since it subscribes to each field's change event.
		// Every field except the restore step gets a relay handler.
		SubscribeOnFieldEvents();
    }

	#region events
	public event Action<int> ValueChangedEvent;
	public event Action<int> MaxValueChangedEvent;
	public event Action<int> RestorePeriodChangedEvent;
	public event Action<int> LastChangeValueTimeChangedEvent;
	public event Action<int> InfiniteUntilChangedEvent;
	public event Action<int> IncrementalMaxValueChangedEvent;
	public event Action<int> LastRestoreStartTimeChangedEvent;

	void SubscribeOnFieldEvents()
	{
		ValueField.ValueChangeEvent += OnValueChangedEvent;
		MaxValueField.ValueChangeEvent += OnMaxValueChangedEvent;
		InfiniteUntilField.ValueChangeEvent += OnInfiniteUntilChangedEvent;
		LastChangeValueTimeField.ValueChangeEvent += OnLastChangeValueTimeChangedEvent;
		RestorePeriodField.ValueChangeEvent += OnRestorePeriodChangedEvent;
		IncrementalMaxValueField.ValueChangeEvent += OnIncrementalMaxValueChangedEvent;
		LastRestoreStartTimeValueField.ValueChangeEvent += OnLastRestoreStartTimeValueChangedEvent;
	}
	#endregion

	public ResourceModel Resource
	{
		get { return ((ResourceModel)this.Model); }
	}

	public int Value
	{
		get { return ValueField.Value; }
	}

	public int MaxValue
	{
		get { return MaxValueField.Value; }
	}

	public int MinValue
	{
		get { return ValueField.MinValue; }
	}

	public int InfiniteUntil
	{
		get { return InfiniteUntilField.Value; }
	}

	public int LastChangeValueTime
	{
		get { return LastChangeValueTimeField.Value; }
	}

	public int RestorePeriod
	{
		get { return RestorePeriodField.Value; }
	}

	public int RestoreDeltaValue
	{
		get { return RestoreDeltaValueField.Value; }
	}

	public int InfiniteExpireTime
	{
		// Seconds left of the infinite period. InfiniteUntil 1000 at time 900 gives 100, and the
		// value is negative once the end has passed.
		get { return InfiniteUntil - TimeUtils.GetUnixTimeStamp(); }
	}

	public int IncrementalMaxValue
	{
		get { return IncrementalMaxValueField.Value; }
	}

	public int LastRestoreStartTime
	{
		get { return LastRestoreStartTimeValueField.Value; }
	}

	public bool AutoClamp
	{
		set
		{
			// Setter only: applies the flag to every numeric field in the collection and skips
			// entries of any other type.
			foreach (var @field in fields)
			{
				GEUDFieldNumeric numericField = @field.Value as GEUDFieldNumeric;
				if (numericField != null)
				{
					numericField.AutoClamp = value;
				}
			}
		}
	}

	public int TimeToRestore
	{
		get
		{
			// Counts down only while the count is below the incremental max. With period 1800,
			// restore started at 1000 and now 1600, it gives 1200; at 3000 it gives -200, since
			// nothing caps it at zero. A start time in the future yields the full period, and at
			// or above the max the result is 0.
			if (this.Value < this.IncrementalMaxValue)
			{
				int timestamp = TimeUtils.GetUnixTimeStamp();
				int lastRestoreStartTime = this.LastRestoreStartTime;
				if (timestamp >= lastRestoreStartTime)
				{
					return this.RestorePeriod - (timestamp - this.LastRestoreStartTime);
				}
				else
				{
					return this.RestorePeriod;
				}
			}
			else
			{
				return 0;
			}
		}
	}

	public bool IsInfinited
	{
		// The default InfiniteUntil of 0 keeps this false.
		get { return TimeUtils.GetUnixTimeStamp() < this.InfiniteUntil; }
	}

	public bool IsRegenerationRequired
	{
		get { return CheckRegenerationNeed(this.Value, this.IncrementalMaxValue, this.RestoreDeltaValue); }
	}

	public UDModification CheckForTimeTravel()
	{
		// A stored modified_at later than now means the device clock moved back. The returned
		// modification resets it to the current time; null means there is nothing to fix.
		if (this.LastChangeValueTime > TimeUtils.GetUnixTimeStamp())
		{
			Debug.LogWarning("Greetings time traveller! Fixing last resource modification time");
			return CreateModificationsOnFixLastChangeValueTime();
		}
		else
		{
			return null;
		}
	}

	public UDModification CreateModificationsOnFixLastChangeValueTime()
	{
		return UDModification.createUDModification(typeof(ResourceModel), this.Resource.Id, LastChangeValueTimeField.Name, TimeUtils.GetUnixTimeStamp(), null);
	}

	public List<UDModification> CreateeModificationsOnSkillUsing()
	{
		// While infinite, using a skill costs nothing and yields an empty list.
		if (IsInfinited)
		{
			return new List<UDModification>();
		}

		// Spends one unit and stamps modified_at with the current time.
		List<UDModification> resourceModifications = new List<UDModification>()
		{
			UDModification.createUDModification(typeof(ResourceModel), this.Resource.Id, ValueField.Name, null, -1),
			UDModification.createUDModification(typeof(ResourceModel), this.Resource.Id, LastChangeValueTimeField.Name, TimeUtils.GetUnixTimeStamp(), null)
		};
		TryAppendLastRestoreStartTimeModification(resourceModifications);

		return resourceModifications;
	}

	public List<UDModification> CreateModificationsOnRumFromFriends()
	{
		// Adds one unit without checking whether a restore cycle starts.
		return new List<UDModification>()
		{
			UDModification.createUDModification(typeof(ResourceModel), this.Resource.Id, ValueField.Name, null, 1),
		};
	}
	public List<UDModification> CreateModificationsOnFirstHintBoost()
	{
		// Adds three units and may open a restore cycle.
		List<UDModification> resourceModifications = new List<UDModification>()
		{
			UDModification.createUDModification(typeof(ResourceModel), this.Resource.Id, ValueField.Name, null, 3)
		};
		TryAppendLastRestoreStartTimeModification(resourceModifications);

		return resourceModifications;
	}

	public List<UDModification> CreateModificationByValue(int delta, bool clampByIncrementalMax = false)
	{
		List<UDModification> resourceModifications = new List<UDModification>();

		int clampedDelta = delta;

		// With clamping, nothing is produced at or above the incremental max, and a positive delta
		// is cut to the gap: count 3, max 5 and delta 4 give 2. Negative deltas pass unchanged,
		// since the lower bound is int.MinValue.
		if (clampByIncrementalMax)
		{
			if (this.Value >= this.IncrementalMaxValue)
			{
				return resourceModifications;
			}

			clampedDelta = Mathf.Clamp(delta, int.MinValue, this.IncrementalMaxValue - this.Value);
		}
		
		resourceModifications.Add(UDModification.createUDModification(typeof(ResourceModel), this.Resource.Name, ValueField.Name, null, clampedDelta));
		TryAppendLastRestoreStartTimeModification(resourceModifications);

		return resourceModifications;
	}

	public int AddModificationByDeltaClamped(int delta, List<UDModification> modificationsList)
	{
		if (IsInfinited)
		{
			return 0;
		}

		// Clamps so the count stays within the field's range and returns the part that fits. Count
		// 2, minimum 0 and delta -5 give raw -3 and clamped 0, so the applied delta is -5 + 3 =
		// -2. Returns 0 and adds nothing while infinite.
		int rawDeltaSum = this.Value + delta;
		int clampedDeltaSum = Mathf.Clamp(rawDeltaSum, ValueField.MinValue, ValueField.MaxValue);
		int clampedDelta = delta + (clampedDeltaSum - rawDeltaSum);

		if (clampedDelta != 0)
		{
			modificationsList.Add(UDModification.createUDModification(typeof(ResourceModel), this.Resource.Name, ValueField.Name, null, clampedDelta));
		}
		// Runs even when nothing was added, so earlier entries in the shared list can still
		// trigger the restore start entry.
		TryAppendLastRestoreStartTimeModification(modificationsList);

		return clampedDelta;
	}

	public int AddModificationByDelta(int delta, List<UDModification> modificationsList)
	{
		// No clamping and no infinite check: the caller's delta is added and returned as given.
		modificationsList.Add(UDModification.createUDModification(typeof(ResourceModel), this.Resource.Name, ValueField.Name, null, delta));
		TryAppendLastRestoreStartTimeModification(modificationsList);

		return delta;
	}

	public List<UDModification> CreateModificationInfiniteFor(int amount)
	{
		// A delta on infinite_until, which SetIntValue turns into an absolute end time counted
		// from now or from the current end, whichever is later.
		List<UDModification> resourceModifications = new List<UDModification>()
		{
			UDModification.createUDModification(typeof(ResourceModel), this.Resource.Name, InfiniteUntilField.Name, null, amount)
		};

		return resourceModifications;
	}

	public List<UDModification> CreateDepletingModification()
	{
		// The delta is minus the count read at build time, so a count of 4 gives -4 and ends at
		// zero.
		List<UDModification> resourceModifications = new List<UDModification>()
		{
			UDModification.createUDModification(typeof(ResourceModel), this.Resource.Id, ValueField.Name, null, -ValueField.Value)
		};
		TryAppendLastRestoreStartTimeModification(resourceModifications);

		return resourceModifications;
	}

	public List<UDModification> CreateModificationOnRestore(int delta, int timestamp)
	{
		// Sets last_restore_start_time explicitly to the given timestamp, so no automatic restore
		// start entry is appended.
		List<UDModification> resourceModifications = new List<UDModification>()
		{
			UDModification.createUDModification(typeof(ResourceModel), this.Resource.Name, ValueField.Name, null, delta),
			UDModification.createUDModification(typeof(ResourceModel), this.Resource.Name, LastRestoreStartTimeValueField.Name, timestamp, null)
		};

		return resourceModifications;
	}

	public static bool CheckRegenerationNeed(int value, int incrementalMaxValue, int restorePeriod)
	{
		// Needed only below the incremental max and with a positive third argument.
		return (value < incrementalMaxValue && restorePeriod > 0);
	}

	void OnValueChangedEvent(GEUDFieldNumeric sender, int prevValue)
	{
		// The outer check avoids queueing a jumper when nobody listens. The inner check runs when
		// the jumper's action runs and skips the call if all handlers were removed by then. The
		// jumper's condition always returns true. The other relay handlers below follow the same
		// pattern.
		if (this.ValueChangedEvent != null)
		{
			InGThreadReturner.getInstance().addJumper(InGThreadReturner.ThreadJumperWrapper.GetJumper(
				() =>
				{
					return true;
				},
				() =>
				{
					if (this.ValueChangedEvent != null)
					{
						this.ValueChangedEvent(prevValue);
					}
				}));
		} 
	}

	void OnMaxValueChangedEvent(GEUDFieldNumeric sender, int prevValue)
	{
		if (this.MaxValueChangedEvent != null)
		{
			InGThreadReturner.getInstance().addJumper(InGThreadReturner.ThreadJumperWrapper.GetJumper(
				() =>
				{
					return true;
				},
				() =>
				{
					if (this.MaxValueChangedEvent != null)
					{
						this.MaxValueChangedEvent(prevValue);
					}
				}));
		}
		// Runs whether or not anyone listens, so the count's upper bound always follows the max
		// field.
		this.ValueField.MaxValue = this.MaxValue;
	}

	void OnInfiniteUntilChangedEvent(GEUDFieldNumeric sender, int prevValue)
	{
		if (this.InfiniteUntilChangedEvent != null)
		{
			InGThreadReturner.getInstance().addJumper(InGThreadReturner.ThreadJumperWrapper.GetJumper(
				() =>
				{
					return true;
				},
				() =>
				{
					if (this.InfiniteUntilChangedEvent != null)
					{
						this.InfiniteUntilChangedEvent(prevValue);
					}
				}));
		}
	}

	void OnLastChangeValueTimeChangedEvent(GEUDFieldNumeric sender, int prevValue)
	{
		if (this.LastChangeValueTimeChangedEvent != null)
		{
			InGThreadReturner.getInstance().addJumper(InGThreadReturner.ThreadJumperWrapper.GetJumper(
				() =>
				{
					return true;
				},
				() =>
				{
					if (this.LastChangeValueTimeChangedEvent != null)
					{
						this.LastChangeValueTimeChangedEvent(prevValue);
					}
				}));
		}
	}

	void OnRestorePeriodChangedEvent(GEUDFieldNumeric sender, int prevValue)
	{
		if (this.RestorePeriodChangedEvent != null)
		{
			InGThreadReturner.getInstance().addJumper(InGThreadReturner.ThreadJumperWrapper.GetJumper(
				() =>
				{
					return true;
				},
				() =>
				{
					if (this.RestorePeriodChangedEvent != null)
					{
						this.RestorePeriodChangedEvent(prevValue);
					}
				}));
		}
	}

	void OnIncrementalMaxValueChangedEvent(GEUDFieldNumeric sender, int prevValue)
	{
		if (this.IncrementalMaxValueChangedEvent != null)
		{
			InGThreadReturner.getInstance().addJumper(InGThreadReturner.ThreadJumperWrapper.GetJumper(
				() =>
				{
					return true;
				},
				() =>
				{
					if (this.IncrementalMaxValueChangedEvent != null)
					{
						this.IncrementalMaxValueChangedEvent(prevValue);
					}
				}));
		}
	}

	void OnLastRestoreStartTimeValueChangedEvent(GEUDFieldNumeric sender, int prevValue)
	{
		if (this.LastRestoreStartTimeChangedEvent != null)
		{
			InGThreadReturner.getInstance().addJumper(InGThreadReturner.ThreadJumperWrapper.GetJumper(
				() =>
				{
					return true;
				},
				() =>
				{
					if (this.LastRestoreStartTimeChangedEvent != null)
					{
						this.LastRestoreStartTimeChangedEvent(prevValue);
					}
				}));
		}
	}

	bool TryAppendLastRestoreStartTimeModification(List<UDModification> mods)
	{
		// Appends an absolute last_restore_start_time of now, and reports whether it did.
		if (IsLastRestoreStartTimeModificationRequired(mods))
		{
			UDModification lastRestoreStartTimeModification = UDModification.createUDModification(typeof(ResourceModel), this.Resource.Name, lastRestoreStartTimeFieldName, TimeUtils.GetUnixTimeStamp(), null);
		
			mods.Add(lastRestoreStartTimeModification);

			return true;
		}

		return false;
	}

	bool IsLastRestoreStartTimeModificationRequired(List<UDModification> mods)
	{
		if (mods == null || mods.Count == 0)
		{
			return false;
		}

		// Starts from the current values and replays the list in order: an absolute value replaces
		// the running figure and a delta adds to it. Count 5 with a -1 delta gives 4.
		int resourceCount = this.Value;
		int incrementalMaxValue = this.IncrementalMaxValue;
		// The restore period decides whether regeneration can run.
		int restorePeriod = this.RestorePeriod;

		for (int i = 0, count = mods.Count; i < count; i++)
		{
			UDModification mod = mods[i];

			switch (mod.field_name)
			{
					case valueFieldName:
						resourceCount = mod.field_value != null ? (int)mod.field_value : resourceCount + (int)mod.field_delta;
						break;
					case incrementalMaxValueFieldName:
						incrementalMaxValue = mod.field_value != null ? (int)mod.field_value : incrementalMaxValue + (int)mod.field_delta;
						break;
					case restorePeriodFieldName:
						restorePeriod = mod.field_value != null ? (int)mod.field_value : restorePeriod + (int)mod.field_delta;
						break;
					// A list that already sets the restore start time needs no extra entry.
					case lastRestoreStartTimeFieldName:
						return false;
			}
		}

		// True only when regeneration is not required now but the projected state needs it, so the
		// change opens a restore cycle. Incremental max 5, count 5, period 1800 and a -1 delta
		// give a projected 4, below 5 with a positive period.
		return !IsRegenerationRequired && CheckRegenerationNeed(resourceCount, incrementalMaxValue, restorePeriod);
	}

	void AddBonusResourceModifications(UDModification modification, List<UDModification> modificationsList)
	{
		// Only negative count deltas on a resource that is not infinite spread to bonus resources.
		// Absolute values and gains are ignored.
		if (modification.field_name != valueFieldName)
		{
			return;
		}

		if (IsInfinited)
		{
			return;
		}

		if (modification.field_delta == null)
		{
			return;
		}

		int damage = (int) modification.field_delta;

		if (damage >= 0)
		{
			return;
		}


		var bonusResourcesModels = this.Resource.BonusResourcesModels;

		// Spreads the loss over the bonus resources in order, each taking what its clamped range
		// allows, until the applied amounts add up to the damage. Damage -3 with a first bonus at
		// count 2 and minimum 0 takes -2 there and -1 from the next. The original modification is
		// left as it is.
		for (int i = 0, healedHP = 0; (i < bonusResourcesModels.Count && healedHP != damage); i++)
		{
			ResourceUserData bonusResource = bonusResourcesModels[i].ResourceUserData;

			healedHP += bonusResource.AddModificationByDeltaClamped(damage - healedHP, modificationsList);
		}
	}

	public override void SetIntValue(string fieldName, int? value, int? dValue, int applyTime, bool serverSync = false)
	{
		if (string.Equals(fieldName, ValueField.Name))
		{
			// if unlimited
			if(IsInfinited && dValue != null)
			{
				// While infinite, any negative delta on the count is logged and dropped.
				if(dValue != null && dValue < 0)
				{
					DebugConsole.Log("attempt of reduce unlimited value");
					return;
				}	
			}
			// A nonzero delta or a changed absolute value moves modified_at. If the result is
			// below the incremental max and applyTime is positive, modified_at takes applyTime and
			// the caller's sync flag. Otherwise it only moves forward to the later of applyTime
			// and its current value, without sync.
			if (dValue != null && dValue != 0)
			{
				int? newValue = this.ValueField.Value + dValue;
				if (newValue < this.IncrementalMaxValue && applyTime > 0)
				{
					LastChangeValueTimeField.SetValue(applyTime, serverSync);
				}
				else
				{
					LastChangeValueTimeField.SetValue(Math.Max(applyTime, LastChangeValueTimeField.Value), false);
				}
			}
			else if (value != null && value != this.ValueField.Value)
			{
				if (value < this.IncrementalMaxValue && applyTime > 0)
				{
					LastChangeValueTimeField.SetValue(applyTime, serverSync);
				}
				else
				{
					LastChangeValueTimeField.SetValue(Math.Max(applyTime, LastChangeValueTimeField.Value), false);
				}
			}
			// The base applies the count itself, after modified_at has been updated.
			base.SetIntValue(fieldName, value, dValue, applyTime, serverSync);
		}
		else if (string.Equals(fieldName, LastChangeValueTimeField.Name))
		{
			//do nothing.
		}
		else if(string.Equals(fieldName, InfiniteUntilField.Name) && dValue != null && dValue > 0)
		{
			// A positive delta on infinite_until extends from the later of now and the current
			// end. Now 1000, end 1200 and delta 600 give 1800, while an expired end of 500 gives
			// 1600.
			if(dValue != null &&  dValue > 0)
			{
				int timestampNow = TimeUtils.GetUnixTimeStamp();
				if(InfiniteUntil > timestampNow)
				{
					timestampNow = InfiniteUntil;
				}
				DebugConsole.Log("InfiniteUntil setting");
				base.SetIntValue(fieldName, timestampNow + dValue, null, applyTime, serverSync);
			}			
		}
		else
		{
			// All other fields and cases, including absolute infinite_until values, go straight to
			// the base.
			base.SetIntValue(fieldName, value, dValue, applyTime, serverSync);
		}
	}

	public override bool CheckValueOnOutOfRange(string fieldName, int? value, int? dValue)
	{
		// if unlimited
		if (String.Equals(fieldName, ValueField.Name) && IsInfinited && dValue != null)
		{
			// While infinite, a negative count delta returns true here. Everything else is decided
			// by the base check.
			if(dValue != null && dValue < 0)
			{
				DebugConsole.Log("unlimite validation");
				return true;
			}	
		}
		return base.CheckValueOnOutOfRange(fieldName, value, dValue);
	}

	protected override void AddCollaterialModificationsInternal(UDModification modification, List<UDModification> modificationsList)
	{
		// Adds the bonus resources' share of a count loss to the given list.
		AddBonusResourceModifications(modification, modificationsList);
	}
}
