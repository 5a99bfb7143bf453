using System;
using System.Collections.Generic;

public class ModelProvider_ModelsSavingEventArgs : EventArgs
{
	/// <summary>
	/// fail is 0 and success 1, so results of several providers combine with &amp;.
	/// </summary>
	public enum SavingResult { fail = 0, success = 1 }

	public ModelProvider_ModelsSavingEventArgs(Dictionary<Type, List<object>> models, object requestId, SavingResult savingResult)
	{
		this.models = models;
		this.requestId = requestId;
		this.savingResult = savingResult;
	}

	public Dictionary<Type, List<object>> models { get; set; }
	public object requestId { get; set; }
	public SavingResult savingResult { get; set; }
}
