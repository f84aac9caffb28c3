/*
 * Builds a nested, read-only report of ticket assignments for each assignee. Each AssigneeData
 * holds an AssignmentData, which splits into current totals (assigned counts only) and today's
 * totals (assigned and done counts). Every count node derives from AssignmentDataBase, which keeps
 * a medical and an admin count, each broken into patient-flow and reception-flow numbers. All
 * values are passed in through constructors and exposed only as get-only properties, so a report
 * cannot change after it is built.
 */
using System.Text.Json.Serialization;
using System.Collections.Immutable;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class AssignmentStatisticsResponse
    {
        public ImmutableArray<AssigneeData> AssigneeData { get; }

        public AssignmentStatisticsResponse(ImmutableArray<AssigneeData> assigneeData)
        {
            AssigneeData = assigneeData;
        }
    }

    public class AssigneeData
    {
        public int Id { get; }
        public string Name { get; }
        public AssigneeType Type { get; }
        public AssignmentData Assignments { get; }

        public AssigneeData(int id, string name, AssigneeType assigneeType, AssignmentData assignmentData)
        {
            Id = id;
            Name = name;
            Type = assigneeType;
            Assignments = assignmentData;
        }
    }

    public class AssignmentData
    {
        public CurrentAssignments TotalCurrent { get; }
        public TodayAssignments TotalToday { get; }
        public AssignmentData(CurrentAssignments current, TodayAssignments today)
        {
            TotalCurrent = current;
            TotalToday = today;
        }
    }

    public class CurrentAssignments
    {
        public AssignedData Assigned { get; }
        public CurrentAssignments(AssignedData assigned)
        {
            Assigned = assigned;
        }
    }

    public class TodayAssignments
    {
        public AssignedData Assigned { get; }
        public DoneData Done { get; }

        public TodayAssignments(AssignedData assigned, DoneData done)
        {
            Assigned = assigned;
            Done = done;
        }
    }

    /// <summary>
    /// Shared by the assigned, done and urgent nodes. Medical and Admin are recomputed from their
    /// flow breakdowns on each read, so the totals always match the breakdowns.
    /// </summary>
    public abstract class AssignmentDataBase
    {
        public int Medical => MedicalCount.Total;
        public PatientTriageFlowTypeCount MedicalCount { get; }
        public int Admin => AdminCount.Total;
        public PatientTriageFlowTypeCount AdminCount { get; }

        protected AssignmentDataBase(
            PatientTriageFlowTypeCount medical,
            PatientTriageFlowTypeCount admin)
        {
            MedicalCount = medical;
            AdminCount = admin;
        }
    }

    public class AssignedData : AssignmentDataBase
    {
        /// <summary>
        /// Urgent counts carried with the assigned counts, using the same medical and admin split.
        /// </summary>
        public UrgentData UrgentData { get; }

        public AssignedData(
            PatientTriageFlowTypeCount medical,
            PatientTriageFlowTypeCount admin,
            UrgentData urgentData) : base(medical, admin)
        {
            UrgentData = urgentData;
        }
    }

    public class DoneData : AssignmentDataBase
    {
        public DoneData(
            PatientTriageFlowTypeCount medical,
            PatientTriageFlowTypeCount admin) : base(medical, admin)
        {
        }
    }

    public class UrgentData : AssignmentDataBase
    {
        public UrgentData(
            PatientTriageFlowTypeCount medical,
            PatientTriageFlowTypeCount admin) : base(medical, admin)
        {
        }
    }

    public class PatientTriageFlowTypeCount
    {
        public int PatientFlow { get; }
        public int ReceptionFlow { get; }
        /// <summary>
        /// Left out of JSON, so clients get only the two flow counts. For example, reception 3 and
        /// patient 2 give a Total of 5, which appears as Medical or Admin on the parent node.
        /// </summary>
        [JsonIgnore]
        public int Total => PatientFlow + ReceptionFlow;

        /// <summary>
        /// The constructor takes the reception flow first, in the opposite order to the properties,
        /// so positional arguments must follow this order.
        /// </summary>
        public PatientTriageFlowTypeCount(int receptionFlow, int patientFlow)
        {
            ReceptionFlow = receptionFlow;
            PatientFlow = patientFlow;
        }
    }
}
