/*
 * Enumerates products with explicit values, with None as zero and the default.
 */
namespace Valvirel.Account.PublicDto
{
    public enum ProductType
    {
        None = 0,
        Chain = 1,
        Updater = 2,
    }
}
