namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    /// <summary>
    /// A recipient known only by an e-mail address, with no contact behind it.
    /// </summary>
    public class Emailable : IEmailable
    {
        public Emailable(string emailAddress)
        {
            EmailAddress = emailAddress;
        }

        public string EmailAddress { get; }
    }
}
