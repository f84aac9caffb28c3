/*
 * Holds message length limits, age thresholds in whole years, greeting words and fixed sample ids
 * for text messages. The greetings carry no trailing space, so the caller adds any separator
 * before a name.
 */
namespace valviRel.Shared.Constants;

public static class SmsConstants
{
    public const int DefaultMessageLengthLimit = 612;
    public const int MaximumMessageOverflow = 50;

    public const int DefaultMaxMessagesLengthLimit = 20;

    public const int GreetingToneThresholdAgeYears = 30;
    public const int ChildGreetingThresholdAgeYears = 7;

    public const string InformalGreeting = "Hi";
    public const string FormalGreeting = "Dear";
    public const string ChildGreeting = "Dear parent/guardian of";

    public const string ExampleFloreyUrlId = "0123456789";
    public const string ExampleVideoConsultId = "3a2065ca-ef97-4b96-af2d-852ffd6bebcd";
    public const string ExampleSelfBookUrlId = "012345";
}
