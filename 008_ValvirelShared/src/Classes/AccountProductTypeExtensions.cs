/*
 * Extension helpers for AccountProductType. One uses Chain when a nullable product has no value;
 * the other maps a product to the analytics ClientApp value of the same name.
 */
using Valvirel.Library.Extensions.Analytics;

namespace valviRel.Shared.Classes
{
    public static class AccountProductTypeExtensions
    {
        public static AccountProductType GetProductDefaultingToChain(this AccountProductType? product)
        {
            return product ?? AccountProductType.Chain;
        }

        public static AnalyticPropertyValue.ClientApp ToClientApp(this AccountProductType productType)
        {
            switch (productType)
            {
                case AccountProductType.None:
                    return AnalyticPropertyValue.ClientApp.None;

                case AccountProductType.Chain:
                    return AnalyticPropertyValue.ClientApp.Chain;

                case AccountProductType.Fleming:
                    return AnalyticPropertyValue.ClientApp.Fleming;

                case AccountProductType.MobileApp:
                    return AnalyticPropertyValue.ClientApp.MobileApp;

                // Any value outside the four named cases, including any added enum member, is
                // reported as None rather than raising an error.
                default:
                    return AnalyticPropertyValue.ClientApp.None;
            }
        }
    }
}
