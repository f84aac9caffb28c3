/*
 * Kinds of principal system; Unknown is 0, so an unset field reads as Unknown.
 */
namespace valviRel.Domain
{
    public enum PrincipalSystemType
    {
        Unknown, Altatec, SystmOne, Vision, Server, Manual
    }
}
