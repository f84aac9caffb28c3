/*
 * Maps patient record sections between the names shown to the user and PatientRecordSection
 * values. GetPatientRecordSectionList builds the (name, default-checked) list for a clinical
 * system. The two GetPatientRecordSectionToInclude overloads go the other way: they take whatever
 * the user has checked, either in the sections dialog or in the attach button's menu, and return
 * the matching enum values. The text constants are the only link between the two directions, so a
 * shown label must match them exactly.
 */
using valviRel.ServiceLayer.Entities;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;
using valviRel.UI.Shared.Attachments;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.UI.ExternalEmail.RecordView;

public static class PatientRecordSectionHelper
{
    private const string _recordSectionProblems = "Problems";
    private const string _recordSectionInvestigations = "Investigations";
    private const string _recordSectionMedications = "Medications";
    private const string _recordSectionImmunisations = "Immunisations";
    private const string _recordSectionAllergies = "Allergies";
    private const string _recordSectionLatestConsultations = "Latest 3 consultations";

    /// <summary>
    /// Example: for a system other than Autocomplete with includeLatestConsultations set, the
    /// sorted result is Allergies, Immunisations, Investigations, Latest 3 consultations,
    /// Medications, Problems. Every entry is true except Latest 3 consultations.
    /// </summary>
    public static ImmutableArray<(string sectionName, bool isEnabled)> GetPatientRecordSectionList(PrincipalSystemType clinicalSystemType, bool includeLatestConsultations)
    {
        var list = new List<(string sectionName, bool isEnabled)>
        {
            (_recordSectionAllergies, true),
            (_recordSectionImmunisations, true),
            (_recordSectionMedications, true),
            (_recordSectionProblems, true)
        };

        if (clinicalSystemType != PrincipalSystemType.Autocomplete)
        {
            list.Add((_recordSectionInvestigations, true));
        }

        if (includeLatestConsultations)
        {
            // This is added unchecked, so the user has to opt in to it.
            list.Add((_recordSectionLatestConsultations, false));
        }
        
        // The list is sorted by display name with the default string comparer, not kept in
        // insertion order.
        return list.OrderBy(x => x.sectionName).ToImmutableArray();
    }

    public static ImmutableArray<PatientRecordSection> GetPatientRecordSectionToInclude(ImmutableArray<RecordSectionViewModel> sectionsToDisplay)
    {
        // The result follows the order of GetSectionEnumTextPairs, not the display order. Any
        // entry whose text has no pair, such as a "Select All" row, is skipped.
        return GetSectionEnumTextPairs
            .Where(pair => sectionsToDisplay.Any(x => x.Text == pair.sectionName && x.IsChecked))
            .Select(x => x.pair)
            .ToImmutableArray();
    }

    public static ImmutableArray<PatientRecordSection> GetPatientRecordSectionToInclude(
        AttachFileControlButtonsViewModel buttonsViewModel)
    {
        return GetSectionEnumTextPairs
            .Where(pair => buttonsViewModel.AttachPatientRecordSummaryButton?.PatientRecordSummaryButton.GetMenuItemCheckedByText(pair.sectionName) ?? false)
            .Select(x => x.pair)
            .ToImmutableArray();
    }
    
    /// <summary>
    /// A new array is built on each read. This is the single table from display text to enum value.
    /// </summary>
    private static IEnumerable<(string sectionName, PatientRecordSection pair)> GetSectionEnumTextPairs => new[]
    {
        (_recordSectionProblems, PatientRecordSection.Problems),
        (_recordSectionAllergies, PatientRecordSection.Allergies),
        (_recordSectionInvestigations, PatientRecordSection.Investigations),
        (_recordSectionImmunisations, PatientRecordSection.Immunisations),
        (_recordSectionMedications, PatientRecordSection.Medications),
        (_recordSectionLatestConsultations, PatientRecordSection.LatestConsultations),
    };
}
