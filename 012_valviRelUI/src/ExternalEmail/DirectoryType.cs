/*
 * Picks between two directory presentations: a component directory or a basic drop-down.
 */
namespace valviRel.UI.ExternalEmail;

public enum DirectoryType
{
    ComponentDirectory,
    BasicDropDown
}
