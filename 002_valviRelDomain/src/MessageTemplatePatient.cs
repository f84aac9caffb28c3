/*
 * Carries the four patient details that MessageRenderer uses to build greetings, each set once at
 * construction.
 */
namespace valviRel.Domain
{
    public class MessageTemplatePatient
    {
        public MessageTemplatePatient(
            int? ageInYears,
            string title,
            string firstName,
            string lastName
        )
        {
            AgeInYears = ageInYears;
            Title = title;
            FirstName = firstName;
            LastName = lastName;
        }

        /// <summary>
        /// A null age reaches RenderGreeting as unknown, and the formal greeting is chosen.
        /// </summary>
        public int? AgeInYears { get; }
        public string Title { get; }
        public string FirstName { get; }
        public string LastName { get; }
    }
}
