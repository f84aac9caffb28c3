/*
 * A warning rule takes a string value and returns a WarningResult.
 */
namespace valviRel.UI.ExternalEmail.ValidationRules;

public interface IWarningRule
{
    WarningResult Check(string value);
}
