namespace valviRel.SystemProvider.SystmOne;

public interface ISystmOneLogger : IPrincipalSystemSingleRaiseLogger
{
}
