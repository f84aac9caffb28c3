/*
 * Lists the kinds of UI or API element an analytics event can be about.
 */
namespace Valvirel.Library.Extensions.Analytics;

public enum EventObjectType
{
    Api,
    Button,
    Component,
    Input,
    Link,
    List,
    ListItem,
    Menu,
    MenuItem,
    Option,
    Page,
    Tab,
    Action,
    FormElement,
    FormOption,
}
