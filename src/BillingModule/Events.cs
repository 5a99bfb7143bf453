namespace BillingModule
{
    /// <summary>
    /// Wrapper class for Billing events.
    /// </summary>
	public static class Events
	{
        /// <summary>
        ///Wrapper class for SuccessPurchasing events.
        /// </summary>
        public static class SuccessPurchasing
        {
            /// <summary>
            /// Listeners subscribe by this exact string; the name differs from the class name, so
            /// do not rename it.
            /// </summary>
            public const string name = "UnibillProvider.successPurchasing";

            public static class Args
            {
                /// <summary>
                /// The price value and currency keys carry the store price paid in the local
                /// currency.
                /// </summary>
                public const string realPriceValue = "realPriceValue";
                public const string realPriceCurrency = "realPriceCurrency";
                public const string transactionId = "transactionId";
                /// <summary>
                /// The key is spelled this way and listeners must use the same spelling.
                /// </summary>
                public const string reciept = "reciept";
                public const string originalPurchaseJson = "originalPurchaseJson";
                public const string productId = "productId";
                public const string productName = "productName";
            }
        }

        /// <summary>
        ///Wrapper class for ProductShow events.
        /// </summary>
        public static class ProductShow
        {
            /// <summary>
            /// Sent when a product is shown to the player.
            /// </summary>
            public const string name = "ProductController.productShow";
        }
	}
}
