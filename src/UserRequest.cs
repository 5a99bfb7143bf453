/*
 * One social request to or from a user, with conversion to and from the server's JSON and a read
 * flag per id kept in PlayerPrefs.
 */
using UnityEngine;
using SocialClientModule;
using Assets.modules.utils.Json;

public class UserRequest
{
	public int requestId;
	public int? id
	{
		get;
		private set;
	}

	public string to;
	public string fromId
	{
		get;
		private set;
	}

	public ISocialUser fromUser;
	public string requestType;

	UserRequest()
	{
	}

	public UserRequest(Request r, ISocialUser u)
	{
		this.requestId = r.id;
		this.to = u.Id;
	}

	string getPrefsKey()
	{
		// For id 42 the key is "request_read_ 42", space included. With no id, .Value throws
		// InvalidOperationException.
		return "request_read_ " + System.Convert.ToString(this.id.Value);
	}

	public bool isRead
	{
		get
		{
			// a request might be without id, even though supported; those should not be read
			// at all
			if (!this.id.HasValue)
				return false;

			if (PlayerPrefs.HasKey(getPrefsKey()) &&
			    PlayerPrefs.GetInt(getPrefsKey()) == 1)
				return true;
			
			return false;
		}
		set
		{
			PlayerPrefs.SetInt(getPrefsKey(), value ? 1 : 0);
		}
	}

	public JSONClass ToJSON()
	{
		JSONClass l = new JSONClass();
		l.Add ("request_id", System.Convert.ToString(this.requestId));
		l.Add ("to", this.to);
		// The public constructor never sets id, so requests built for sending carry no id field.
		if (this.id != null)
			l.Add ("id", System.Convert.ToString(this.id));
		l.Add ("social_request_id", string.Empty);

		return l;
	}

	public static UserRequest FromJSON(JSONClass c)
	{
		UserRequest r = new UserRequest();
		r.requestId = int.Parse((string)c["request_id"]);
		r.to = (string)c["to"];

		// A missing id, or one that does not parse as an int, leaves id null.
		if (!JSON.IsNull(c, "id"))
		{
			int id = 0;
			if (int.TryParse(((string)c["id"]), out id) == false)
				r.id = null;
			else
				r.id = id;
		}
		else
			r.id = null;

		// fromId is set only when the JSON has a user with a uid. Otherwise it stays null, and
		// LoadSuccess skips such incoming requests.
		if (!JSON.IsNull(c, "user") && !JSON.IsNull(c["user"], "uid"))
		{
			r.fromId = (string)c["user"]["uid"];
		}

		return r;
	}
}
