/*
 * Holds one model's user data as named fields and applies incoming changes to them. Numeric fields
 * take either an absolute value or a delta, and string fields are reconciled by modification time.
 * IsChanged, Reset and MarkAsSaved walk every non-null field. Lookups use the exact field name,
 * and an unknown name only logs a warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.modules.utils.Json;

/// <summary>
/// Класс для описания пользовательских данных игрового редактора.
/// </summary>
public class GEUserData {
	[NonSerialized]
	protected Dictionary<string,GEUDField> fields;

	/// <summary>
	/// The dictionary starts empty, so every setter only warns until fields are added to it.
	/// </summary>
	public GEUserData(GEModel model) {
		this.fields = new Dictionary <string,GEUDField>();
		this.Model  = model;
	}

	public GEModel Model  {
		get;
		private set;
	}

	public IEnumerable<GEUDField> Fields {
		get {
			return fields.Values;
		}
	}

	/// <summary>
	/// True as soon as any non-null field reports a change; an empty dictionary gives false.
	/// </summary>
	public bool IsChanged {
		get {
			foreach (GEUDField udf in fields.Values) {
				if (udf == null) continue;
				if (udf.IsChanged) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Reset user data fields to original values.
	/// </summary>
	public virtual void Reset() {
		foreach (var field in fields.Values) {
			if (field == null) continue;
			field.Reset();
		}
	}

	public void MarkAsSaved() {
		foreach (var field in fields.Values) {
			if (field == null) continue;
			field.MarkAsSaved();
		}
	}

	/// <summary>
	/// When value is set it wins; otherwise the delta is added to the current value, e.g. Value 10
	/// with delta -3 stores 7, passing serverSync through.
	/// </summary>
	public virtual void SetIntValue(string fieldName, int? value, int? delta, int applyTime, bool serverSync = false) {
		if (!ValidateValueAndDValue(value, delta)) {
			return;
		}
		GEUDField field;
		if (fields.TryGetValue(fieldName, out field)) {
			GEUDFieldNumeric numericField = field as GEUDFieldNumeric;
				if (numericField == null) {
					Debug.LogWarning("Try to set int value in not Numeric field");
					return;
				}
				if (value.HasValue) {
					numericField.SetValue(value.Value, serverSync);
				} else {
					numericField.SetValue((numericField.Value + delta.Value) ,serverSync);
				}
		} else {
			Debug.LogWarning(string.Format("can not find field: {0}!",fieldName));
		}
	}

	/// <summary>
	/// Сравнить поля на выход за границы
	/// </summary>
	public virtual bool CheckValueOnOutOfRange(string fieldName, int? value, int? dValue) {
		// A false result also covers invalid arguments, a missing field and a non-numeric field,
		// so false alone does not prove the value is in range.
		if (!ValidateValueAndDValue(value, dValue)) {
			return false;
		}
		GEUDField field;
		if (fields.TryGetValue(fieldName, out field)) {
			GEUDFieldNumeric numericField = field as GEUDFieldNumeric;
			if (numericField == null) {
				Debug.LogWarning("Try to check if value out of range in not Numeric field");
				return false;
			}
			if (value.HasValue) {
				return numericField.CheckValueOnOutOfRange(value.Value);
			} else {
				return numericField.CheckValueOnOutOfRange(numericField.Value + dValue.Value);
			}
		} else {
			Debug.LogWarning(string.Format("can not find field: {0}!",fieldName));
		}
		return false;
	}

	public void AddCollaterialModifications(UDModification modification, List<UDModification> modificationsList) {
		// The modification applies only if its model type equals this model's runtime type and,
		// where given, its id and name id match; because && binds tighter than ||, an empty
		// model_name_id skips the name check.
		if (modification.modelType != Model.thisModelType || 
			(modification.model_id != null && modification.model_id != Model.Id) || 
			!string.IsNullOrEmpty(modification.model_name_id) && modification.model_name_id != Model.Name) {
			return;
		}
		AddCollaterialModificationsInternal(modification, modificationsList);
	}

	/// <summary>
	/// At least one of the two must be set; when both are set it still passes, and callers use
	/// value and ignore delta.
	/// </summary>
	private bool ValidateValueAndDValue(int? value, int? delta) {
		if (!value.HasValue && !delta.HasValue) {
			Debug.LogError(string.Format("value == null && delta == null! type:{0} model.Id:{1}",GetType().Name,Model.Id));
			return false;
		}
		if (value.HasValue && delta.HasValue) {
			Debug.LogWarning(string.Format("value != null && delta != null! delta will ignore! type:{0} model.Id:{1}",GetType().Name,Model.Id));
		}
		return true;
	}

	public virtual void SetStringValue(string field_name, string string_value, int apply_time) {
		GEUDField field;
		if (fields.TryGetValue(field_name, out field)) {
			GEUDFieldString strField = field as GEUDFieldString;
			// A null incoming string or a non-string field is ignored without a warning.
			if (string_value != null && strField != null) {
				//if application saved to server with start time same as string field server apply time then we cannot determine what data was changed on server and so do nothing
				//moreover, if application time less than application time of string field then we should ignore
				if (strField.LastModificationTime < apply_time) {
					strField.SetValue(string_value);
				} else if (strField.LastModificationTime == apply_time) {
					//try to process "string" as JSON values with different keys
					JSONNode localValue = JSONNode.Parse(strField.Value);
					// On a tie, two JSON objects are merged key by key with the server side
					// winning, e.g. local {"a":1,"b":2} and server {"b":3,"c":4} give
					// {"a":1,"b":3,"c":4}; any other shape is replaced by the server string.
					JSONNode serverValue = JSONNode.Parse(string_value);
					//can merge only.
					if (localValue is JSONClass && serverValue is JSONClass) {
						var pairsToAdd = new List<Tuple<string, JSONNode>>();
						foreach (var key in ((JSONClass) serverValue).getKeys()) {
							if (!localValue.ContainsKey(key)) {
								pairsToAdd.Add(Tuple.Create(key, serverValue[key]));
							} else {
								localValue[key] = serverValue[key];
							}
						}
						foreach (var tuple in pairsToAdd) {
							localValue.Add(tuple.Item1, tuple.Item2);
						}
						strField.SetValue(localValue.ToString());
					}
					else {
						strField.SetValue(string_value);
					}
				}
			}
		} else {
			Debug.LogWarning(string.Format("can not find field: {0}!",field_name));
		}
	}

	/// <summary>
	/// Called only for modifications that passed the filter in AddCollaterialModifications; the
	/// base version adds nothing to the list.
	/// </summary>
	protected virtual void AddCollaterialModificationsInternal(UDModification modification, List<UDModification> modificationsList) {
	}
}
