using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Sales;

/// <summary>
/// Similar to operation locks structure, but this is only for operation allowances.
/// Simple ruleset in this module:
///     1) Adds product load WaitConditions:
///         1.1) No popups currently opened and no popups are opening.
///     2) Disallows sending game progress to server while an offer is actively displayed.
/// </summary>
public class OperationAllowanceContainer
{

	public OperationAllowanceContainer()
	{
	}

	/// <summary>
	/// Determines whether this instance is allowed to load products.
	/// </summary>
	/// <returns><c>true</c> if this instance is allowed to load products; otherwise, <c>false</c>.</returns>
	public bool IsProductsUpdateAllowed
	{
		get
		{
			// Loading is refused while the popup manager is missing, so products never load before
			// it exists.
			return PopupManager.Instance != null && !PopupManager.Instance.IsPopupOpenedOrOpening;
		}
	}

	/// <summary>
	/// Determines whether this instance is allowed to sync game progress.
	/// </summary>
	/// <returns><c>true</c> if this instance is allowed sync game progress; otherwise, <c>false</c>.</returns>
	public bool IsServerSyncAllowed
	{
		get
		{
			// With no offer manager registered, sync counts as allowed.
			OfferManager offerMgr = OfferManager;
			return offerMgr == null || offerMgr.ActiveDisplaysCount== 0;
		}
	}

	protected OfferManager OfferManager
	{
		get
		{
			// Looked up on every access, so the result can change between calls.
			return (ComponentProvider.GetProviderComponent(typeof(OfferManager)) as OfferManager);
		}
	}
}
