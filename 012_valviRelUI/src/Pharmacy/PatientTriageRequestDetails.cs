/*
 * Plain data for a pharmacy triage request: question and answer pairs, gathered in a wrapper whose
 * array is default until assigned, and enumerating a default ImmutableArray throws.
 */
using System.Collections.Immutable;


namespace valviRel.UI.Pharmacy
{
    public class PatientTriageRequestDetailsWrapper
    {
        public ImmutableArray<PatientTriageRequestDetails> Details { get; set; }
    }

    public class PatientTriageRequestDetails
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        
        public PatientTriageRequestDetails(string question, string answer)
        {
            Question = question;
            Answer = answer;
        }
    }
}
