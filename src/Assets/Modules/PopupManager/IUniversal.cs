/*
 * Lets callers choose a shop's starting tab by ShopContext without knowing the popup's concrete
 * type.
 */
namespace Assets.Modules.PopupManager
{
    public interface IUniversalShopPopup
    {
        void SetStartingShopContext(ShopContext startContext);
    }

    public enum ShopContext
    {
        golds,
        coins,
        boosters,
        sets
    }
}
