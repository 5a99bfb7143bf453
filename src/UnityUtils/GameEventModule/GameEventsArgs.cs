using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityUtils.GameEventModule {
	/// <summary>
	/// This is the common, the most primitive arguments for the game events
	/// Create your own agruments class derived from the current one if you need
	/// more information
	/// </summary>
	public class GameEventsArgs : EventArgs {

		protected Dictionary<string, object> _args;

		/// <summary>
		/// Returns a copy; changing it does not change the stored arguments.
		/// </summary>
		public Dictionary<string, object> args {
			get {
				return new Dictionary<string, object>(_args);
			}
		}

		public object Sernder {
			get;
			set;
		}

		public GameEventsArgs(object imSender = null) {
			this.Sernder = imSender;
			_args = new Dictionary<string, object>();
		}

		/// <summary>
		/// The args getter copies, so the new instance shares no dictionary with the original.
		/// </summary>
		public GameEventsArgs(GameEventsArgs original) : this(original != null ? original.Sernder : null) {
			if (original != null)
				this._args = original.args;
		}

		public void SetArg(string key, object value) {
			_args[key] = value;
		}

		/// <summary>
		/// A missing key returns null instead of throwing.
		/// </summary>
		public object GetArg(string key) {
			object tmp;
			_args.TryGetValue(key, out tmp);            
			return tmp;
		}
	}
}
