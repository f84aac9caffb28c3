/*
 * Holds ticket assignment counts as a nested, read-only tree: each AssigneeData holds one
 * AssignmentData, which splits into current figures and today's figures. The current figures carry
 * only Assigned counts, while today's carry both Assigned and Done. Every leaf derives from
 * AssignmentDataBase, which holds a medical and an admin PatientTriageFlowTypeCount and exposes
 * their sums. AssignedData adds an UrgentData breakdown with the same medical/admin shape. All
 * values are set once through constructors.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto
{
    public class AssigneeData
    {
        public int Id { get; }
        public string Name { get; }
        public AssigneeType Type { get; }
        
        public AssignmentData Assignments { get; }
        
        public AssigneeData(
            int id,
            string name,
            AssigneeType assigneeType,
            AssignmentData assignmentData)
        {
            this.Id = id;
            this.Name = name;
            this.Type = assigneeType;
            this.Assignments = assignmentData;
        }
    }

    public class AssignmentData
    {
        public CurrentAssignments TotalCurrent { get; }
        public TodayAssignments TotalToday {get; }

        public AssignmentData(CurrentAssignments current, TodayAssignments today)
        {
            this.TotalCurrent = current;
            this.TotalToday = today;
        }
    }
    
    public class CurrentAssignments
    {
        public AssignedData Assigned { get; }

        public CurrentAssignments(AssignedData assigned)
        {
            this.Assigned = assigned;
        }
    }
    
    public class TodayAssignments
    {
        public AssignedData Assigned { get; }
        public DoneData Done { get; }

        public TodayAssignments(AssignedData assigned, DoneData done)
        {
            this.Assigned = assigned;
            this.Done = done;
        }
    }

    /// <summary>
    /// Medical and Admin are computed from the two flow counts, so they always agree with them; for
    /// example, a medical count of reception 3 and patient 2 gives Medical 5.
    /// </summary>
    public abstract class AssignmentDataBase
    {
        public int Medical => MedicalCount.Total;
        public PatientTriageFlowTypeCount MedicalCount { get; }

        public int Admin => AdminCount.Total;
        public PatientTriageFlowTypeCount AdminCount { get; }

        protected AssignmentDataBase(PatientTriageFlowTypeCount medical, PatientTriageFlowTypeCount admin)
        {
            this.MedicalCount = medical;
            this.AdminCount = admin;
        }
    }

    public class AssignedData : AssignmentDataBase
    {
        /// <summary>
        /// UrgentData is a separate medical/admin breakdown, held alongside this object's own
        /// counts.
        /// </summary>
        public UrgentData UrgentData { get; }

        public AssignedData(
            PatientTriageFlowTypeCount medical,
            PatientTriageFlowTypeCount admin,
            UrgentData urgentData) : base(medical, admin)
        {
            this.UrgentData = urgentData;
        }
    }

    public class DoneData: AssignmentDataBase
    {
        public DoneData(PatientTriageFlowTypeCount medical, PatientTriageFlowTypeCount admin) : base(medical, admin)
        {
        }
    }

    public class UrgentData: AssignmentDataBase
    {
        public UrgentData(PatientTriageFlowTypeCount medical, PatientTriageFlowTypeCount admin) : base(medical, admin)
        {
        }
    }
    
    public class PatientTriageFlowTypeCount
    {
        public int PatientFlow { get; }
        public int ReceptionFlow { get; }
        
        /// <summary>
        /// The parameters come reception first, then patient, which is the reverse of the property
        /// order; swapping the arguments at a call site silently swaps the two counts.
        /// </summary>
        public PatientTriageFlowTypeCount(int receptionFlow, int patientFlow)
        {
            this.ReceptionFlow = receptionFlow;
            this.PatientFlow = patientFlow;
        }

        /// <summary>
        /// Total is left out of JSON output, but the Medical and Admin sums built from it are still
        /// written.
        /// </summary>
        [JsonIgnore]
        public int Total => PatientFlow + ReceptionFlow;
    }
}
