/*
 * Holds the server's catalogue of social request kinds, each with a numeric id, a type name and a
 * cooldown, and looks them up by type or by id.
 */
using System;
using System.Collections.Generic;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using UnityEngine;

namespace SocialClientModule
{
	public class Request
	{
		public int id;
		public string type;
		public int cooldown;
	}

	public class RequestStorage : MonoBehaviour
	{
		Dictionary<string, Request> _requests;
		bool _loaded;

		/// <summary>
		/// Anything but a JSONArray throws. Each load replaces the whole dictionary, and a later
		/// entry with the same type overwrites an earlier one.
		/// </summary>
		public void LoadRequests(JSONNode n)
		{
			if (n.GetType() != typeof(JSONArray))
			{
				throw new ArgumentException("Should pass a JSON array");
			}

			this._requests = new Dictionary<string, Request>();
			foreach (JSONNode r in n.Childs)
			{
				Request rr = new Request();
				rr.type = (string)r["type"];
				rr.id = Convert.ToInt32((string)r["id"]);
				rr.cooldown = Convert.ToInt32((string)r["cooldown"]);
				this._requests[rr.type] = rr;
			}
		}

		/// <summary>
		/// An unknown type throws KeyNotFoundException.
		/// </summary>
		public Request GetByType(string type)
		{
			return this._requests[type];
		}

		/// <summary>
		/// Linear scan that returns the first match, or an empty string when no kind has that id.
		/// </summary>
		public string GetTypeById(int id)
		{
			foreach (var r in this._requests)
			{
				if (r.Value.id == id)
				{
					return r.Value.type;
				}
			}

			return String.Empty;
		}
	}
}
