namespace BillingModule.Price
{
    /// <summary>
    /// A price in a given currency.
    /// </summary>
    public interface IProductPrice
    {
        /// <summary>
        /// Currency name in ISO code.
        /// </summary>
        string CurrencyName { get; set; }

        /// <summary>
        /// Raw price value.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Price in numeric value.
        /// </summary>
        string NumericValue { get; set; }
    }
}
