/*
 * Settable holder for a price's currency, display value and numeric text.
 */
namespace BillingModule.Price
{
  class BaseProductPrice : IProductPrice
  {
    public string CurrencyName { get; set; }
    public object Value { get; set; }
    public string NumericValue { get; set; }
  }
}
