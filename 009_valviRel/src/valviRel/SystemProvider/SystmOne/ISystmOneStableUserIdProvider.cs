namespace valviRel.SystemProvider.SystmOne
{
    /// <summary>
    /// Supplies an id of the signed-in user that stays the same across runs.
    /// </summary>
    public interface ISystmOneStableUserIdProvider
    {
        string GetStableIdForUser();
    }
}
