namespace Assets.scripts.Models.UserProfile
{
	/// <summary>
	/// Статус покупки.
	/// </summary>
	public enum PurchaseStatus
	{
		Success,
		Fail,
		Cancel
	}
}
