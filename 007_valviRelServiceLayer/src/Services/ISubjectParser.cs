/*
 * Decides whether a subject string is recognised as a Valvirel subject.
 */
namespace valviRel.ServiceLayer.Services
{
    public interface ISubjectParser
    {
        bool IsValvirelSubject(string subject);
    }
}
