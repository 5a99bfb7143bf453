using System;
using System.Text;
using UnityEngine;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.modules.utils.Json;

/// <summary>
/// Базовый класс для описания сущностей GameEditor.
/// 
/// Уникальным идентификатором сущности считается сочетание Id и имени типа сущности.
/// </summary>
[Serializable]
public class GEModel : BaseModel {
	
	/// <summary>
	/// Lifecycle of an entity relative to the server; transitions are filtered by the status
	/// setter.
	/// </summary>
	public enum GEMStatus {
		Actual = 0,
		Created = 1,
		Modified = 2,
		Removed = 3,
		Hidden = 4
	}

	public readonly Type thisModelType;
	[NonSerialized]
	private GEUserData userData;

	[SerializeField]
	public string name = string.Empty;

	protected string _name = string.Empty;
	/// <summary>
	/// New instances start as Created. Because Created ignores Modified, the Id and Name
	/// assignments in the constructor do not mark the model Modified.
	/// </summary>
	private GEMStatus _status = GEMStatus.Created;

	public GEModel(int id, string name) {
		Id   = id;
		Name = name;
		thisModelType = GetType();
	}

	public event Action<GEModel,GEMStatus> StatusChangedEvent;

	public override int Id {
		get {
			return base.Id;
		}
		set {
			if (base.Id == value) {
				return;
			} else {
				status = GEModel.GEMStatus.Modified;
			}
			base.Id = value;
		}
	}

	[ModelField("name")]
	public virtual string Name {
		get {
			// Falls back to the public name field, which Unity serializes; _name is not
			// serialized.
			return string.IsNullOrEmpty(_name) ? name : _name;
		}
		set {
			// Null is normalized to empty, so setting null on an empty name is no change and does
			// not mark the model Modified.
			if (string.IsNullOrEmpty(value)) {
				value = string.Empty;
			}
			if (string.Equals(_name, value)) {
				return;
			} else {
				status = GEModel.GEMStatus.Modified;
			}
			_name = value;
			name = value;
		}
	}

	public DateTime CreatedAt { get; set; }
	
	public DateTime UpdatedAt { get; set; }

	public GEUserData UserData {
		get {
			return userData;
		}
		set {
			userData = value;
		}
	}

	/// <summary>
	/// Модель прошла стадии создания и модификации и была успешно отправлена на сервер.
	/// А при загрузке с сервера - считается актуальной и изменению не подлежит (пока не будет перезагружена).
	/// </summary>
    public GEMStatus status {
		get {
			return _status;
		}
		set {
			if (_status == value) return;
			// An unsaved new model stays Created however often it is edited.
			if (_status == GEMStatus.Created && value == GEMStatus.Modified) return;
			// Removing a model that is still Created turns it Hidden rather than Removed;
			// listeners receive Created as the old status.
			if (_status == GEMStatus.Created && value == GEMStatus.Removed) {
                _status = GEMStatus.Hidden; //если удалили сразу после добавления, то модель считается скрытой
				if (StatusChangedEvent != null) StatusChangedEvent(this, GEMStatus.Created);
				return;
			}
			GEMStatus oldStatus = _status;
			_status = value;
			if (StatusChangedEvent != null) StatusChangedEvent(this, oldStatus);
		}
	}

	public override string ToString () {
		StringBuilder builder = new StringBuilder(GetType().Name);
		builder.Append(" id:").Append(Id);
		builder.Append(" name:").Append(Name);
		builder.Append(" status:").Append(status);
		return builder.ToString();
	}

	public override bool Equals (object obj) {
		// Equality also requires base.Equals, then the same Id and Name.
		if (!base.Equals(obj)) return false;
		GEModel m = obj as GEModel;
		return m != null && m.Id == this.Id && string.Equals(m.Name,this.Name);
	}

	public override int GetHashCode() {
		// Combines the same members Equals compares, so equal models hash alike.
		return base.GetHashCode() ^ Id ^ (Name != null ? Name.GetHashCode() : 0);
	}
}
