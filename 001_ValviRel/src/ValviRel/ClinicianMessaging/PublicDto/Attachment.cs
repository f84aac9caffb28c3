/*
 * Holds an attachment's id and display name, both set once in the constructor.
 */
namespace Valvirel.ClinicianMessaging.PublicDto;

public class Attachment
{
    public int Id { get; }

    public string DisplayName { get; }

    public Attachment(int id, string displayName)
    {
        Id = id;
        DisplayName = displayName;
    }
}
