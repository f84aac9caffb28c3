namespace Valvirel.Account.PublicDto
{
    public enum RegisterAccountProductType
    {
        // Used to support migration
        None = 0,
        /// <summary>
        /// Numbers differ from ProductType past 1, e.g. 2 is Fleming here but Updater there, so do
        /// not cast between them.
        /// </summary>
        Chain = 1,
        Fleming = 2,
        MobileApp = 3,
    }
}
