/*
 * Translates between upper-case product keys for COVID-19 vaccines, SNOMED concepts held in
 * SnomedCodesForCOVIDVaccines, manufacturer display names and dose volumes.
 * DisplayToVaccineConcept maps each of the twelve keys to a primary concept.
 * VaccineConceptToDisplay maps concepts back to keys and also accepts some secondary and tertiary
 * concepts, so a key sent there and back returns the same key. VaccineConceptToManufacturer
 * matches literal ID strings and returns null for an ID it does not list. The other three methods
 * throw ArgumentOutOfRangeException on any unmatched input, null included.
 */
using System;

namespace valviRel.Shared.MedicalCodes;

public static class COVIDVaccineRecallConceptIdHelper
{
    // Vaccine Products
    private const string _productAstrazeneca = "ASTRAZENECA";
    /// <summary>
    /// Product keys are matched by exact ordinal string comparison, so "Pfizer" or "pfizer" falls
    /// through to the throwing arm. A key renamed here changes the input that
    /// DisplayToVaccineConcept accepts and the output that VaccineConceptToDisplay returns.
    /// </summary>
    private const string _productPfizer = "PFIZER";
    
    private const string _productPfizerPaediatric = "PFIZER_PAEDIATRIC";
    private const string _productModerna = "MODERNA";
    private const string _productJanssen = "JANSSEN";
    private const string _productMedicago = "MEDICAGO";
    private const string _productNovavax = "NOVAVAX";
    private const string _productValneva = "VALNEVA";
    private const string _productSinopharm = "SINOPHARM";
    private const string _productCovishield = "COVISHIELD";
    private const string _productCoronaVac = "CORONAVAC";
    private const string _productCovaxin = "COVAXIN";
    
    
    // Manufacturers - used in display
    private const string _manufacturerTest = "Test";
    /// <summary>
    /// These are the strings returned by VaccineConceptToManufacturer. Gamaleya, CanSino, Sanofi
    /// and Test have no product key above, so they are reachable only through that ID lookup.
    /// </summary>
    private const string _manufacturerDisplayAstrazeneca = "AstraZeneca";
    private const string _manufacturerDisplayPfizer = "Pfizer";
    private const string _manufacturerDisplayModerna = "Moderna";
    private const string _manufacturerDisplayJanssen = "Janssen";
    private const string _manufacturerDisplayMedicago = "Medicago";
    private const string _manufacturerDisplayNovavax = "Novavax";
    private const string _manufacturerDisplayValneva = "Valneva";
    private const string _manufacturerDisplaySinopharm = "Sinopharm";
    private const string _manufacturerDisplaySerumInstitueOfIndia = "SII";
    private const string _manufacturerDisplaySinovac = "Sinovac";
    private const string _manufacturerDisplayBharat = "Bharat";
    private const string _manufacturerDisplayGamaleya = "Gamaleya";
    private const string _manufacturerDisplayCanSino = "CanSino";
    private const string _manufacturerDisplaySanofi = "Sanofi";

    /// <summary>
    /// Each key leads to exactly one concept, always the primary one where a product has several.
    /// For example, "PFIZER" gives CominatyConceptPrimary and never CominatyConceptSecondary. A key
    /// not listed, or null, throws ArgumentOutOfRangeException with no message. Every concept
    /// returned here is accepted by VaccineConceptToDisplay and by
    /// VaccineConceptToDoseInMilliliters.
    /// </summary>
    public static string DisplayToVaccineConcept(string vaccineProduct) =>
        vaccineProduct switch
        {
            _productPfizer => SnomedCodesForCOVIDVaccines.CominatyConceptPrimary,
            _productPfizerPaediatric => SnomedCodesForCOVIDVaccines.CominatyPaediatricConceptPrimary,
            _productAstrazeneca => SnomedCodesForCOVIDVaccines.VaxzevriaConceptPrimary,

            _productModerna => SnomedCodesForCOVIDVaccines.SpikeVaxConceptPrimary,
            _productJanssen => SnomedCodesForCOVIDVaccines.JanssenVaccineCovid19AdsorbedSuspensionForInjectionPrimary,
            _productMedicago => SnomedCodesForCOVIDVaccines.Covifenz,
            _productNovavax => SnomedCodesForCOVIDVaccines.Nuvaxovid,
            _productValneva => SnomedCodesForCOVIDVaccines.Valneva,
            _productSinopharm => SnomedCodesForCOVIDVaccines.COVID19Sinopharm,
            _productCovishield => SnomedCodesForCOVIDVaccines.COVISHIELD,
            _productCoronaVac => SnomedCodesForCOVIDVaccines.COVID19VaccineVeroCell,
            _productCovaxin => SnomedCodesForCOVIDVaccines.COVID19VaccineBbibp,
            _ => throw new ArgumentOutOfRangeException(),
        };
        

    /// <summary>
    /// This is the inverse of DisplayToVaccineConcept, but it accepts more inputs.
    /// CominatyConceptSecondary, VaxzevriaConceptSecondary and VaxzevriaConceptTertiary map to the
    /// same key as their primary concept. For example, VaxzevriaConceptTertiary gives
    /// "ASTRAZENECA", and that key maps forward only to VaxzevriaConceptPrimary. Unknown or null
    /// input throws, and the message includes the code.
    /// </summary>
    public static string VaccineConceptToDisplay(string snomed) =>
        snomed switch
        {
            SnomedCodesForCOVIDVaccines.CominatyConceptPrimary => _productPfizer,
            SnomedCodesForCOVIDVaccines.CominatyConceptSecondary => _productPfizer,
            
            SnomedCodesForCOVIDVaccines.CominatyPaediatricConceptPrimary => _productPfizerPaediatric,

            SnomedCodesForCOVIDVaccines.VaxzevriaConceptPrimary => _productAstrazeneca,
            SnomedCodesForCOVIDVaccines.VaxzevriaConceptSecondary => _productAstrazeneca,
            SnomedCodesForCOVIDVaccines.VaxzevriaConceptTertiary => _productAstrazeneca,

            SnomedCodesForCOVIDVaccines.SpikeVaxConceptPrimary => _productModerna,

            SnomedCodesForCOVIDVaccines.JanssenVaccineCovid19AdsorbedSuspensionForInjectionPrimary => _productJanssen,

            SnomedCodesForCOVIDVaccines.Covifenz => _productMedicago,

            SnomedCodesForCOVIDVaccines.Nuvaxovid => _productNovavax,
            
            SnomedCodesForCOVIDVaccines.Valneva => _productValneva,

            SnomedCodesForCOVIDVaccines.COVID19Sinopharm => _productSinopharm,

            SnomedCodesForCOVIDVaccines.COVISHIELD => _productCovishield,

            SnomedCodesForCOVIDVaccines.COVID19VaccineVeroCell => _productCoronaVac,

            SnomedCodesForCOVIDVaccines.COVID19VaccineBbibp => _productCovaxin,
            _ => throw new ArgumentOutOfRangeException($"Invalid snomed code: {snomed}"),
        };

    /// <summary>
    /// This method works on literal ID strings rather than the shared constants, and several IDs
    /// can map to one manufacturer. Unlike its sibling methods it never throws: an unknown ID or
    /// null falls to the discard arm and gives null, so callers must handle a null display name.
    /// </summary>
    public static string VaccineConceptToManufacturer(string snomed) =>
        snomed switch
        {
            "41231234000004321" => _manufacturerTest,

            "39115611000001103" or "39115711000001107" or "39214511000001101" or "44145611000001106"
                or "39116111000001100" or "39115311000001108" or "39214411000001100" => _manufacturerDisplayPfizer,
            "40384611000001108" or "40384711000001104" or "40389011000001100" or "40384411000001105"
                or "40851611000001102" or "40851711000001106" or "40851811000001103" or "40859611000001101"
                or "40851411000001100" or "40851511000001101" or "40556911000001102" or "40557011000001103"
                or "40557111000001102" or "40557211000001108" or "40556711000001104" or "40556811000001107"
                or "41239511000001102" or "41178911000001101" or "42020711000001107" or "42098011000001100"
                or "42098911000001101" or "45353111000001100" => _manufacturerDisplayPfizer,

            "39114911000001105" or "39115011000001105" or "39301211000001105" or "39115111000001106"
                or "39301311000001102" or "39116211000001106" or "39114811000001100" or "39301111000001104"
                or "39114711000001108" or "39301011000001100" or "40402411000001109" or "40402911000001101"
                or "40411511000001102" or "40402311000001102" => _manufacturerDisplayAstrazeneca,

            "39326911000001101" or "39375411000001104" or "39327011000001102" or "39326811000001106"
                or "39375311000001106" or "39326611000001107" or "40801911000001102" or "40803811000001106"
                or "40804011000001103" or "40804311000001100" or "40804411000001107" or "40813111000001102"
                or "40801611000001108" or "40803411000001109" or "40801811000001107" or "40803511000001108"
                or "40520411000001107" or "40520511000001106" or "40520611000001105" or "40520311000001100"
                or "41343811000001106" or "40658111000001109" or "42023311000001102" => _manufacturerDisplayModerna,

            "39230211000001104" or "39233911000001100" or "39230411000001100" or "39230311000001107"
                or "39230011000001109" or "39230111000001105" => _manufacturerDisplayJanssen,

            "39826711000001101" or "39828011000001104" or "39827011000001100" or "39826911000001104"
                or "39826211000001108" or "39826411000001107" => _manufacturerDisplayMedicago,

            "39473011000001103" or "39330711000001103" or "39473211000001108" or "39473111000001102"
                or "39472811000001101" or "39472911000001106" => _manufacturerDisplayNovavax,
            
            "39373511000001104" or "39375211000001103" or "39374711000001106" or "39374411000001100"
                or "39373011000001107" or "39373111000001108" => _manufacturerDisplayValneva,

            "40331611000001100" or "40335611000001102" or "40331711000001109" or "40331511000001104" => _manufacturerDisplaySinopharm,

            "40348011000001102" or "40366311000001107" or "40348211000001107" or "40348311000001104"
                or "40348511000001105" or "40348611000001109" => _manufacturerDisplaySerumInstitueOfIndia,
            "40347611000001105" or "40347711000001101" or "40347811000001109" or "40347911000001104" => _manufacturerDisplaySerumInstitueOfIndia,

            "40306411000001101" or "40329811000001103" or "40306511000001102" or "40306211000001100" => _manufacturerDisplaySinovac,

            "40332311000001101" or "40335311000001107" or "40332411000001108" or "40332511000001107"
                or "40332111000001103" or "40332211000001109" => _manufacturerDisplayBharat,

            "40387411000001100" or "40387511000001101" or "40388611000001103" or "40387311000001107"
                or "40387711000001106" or "40387811000001103" or "40388811000001104" or "40387611000001102"
                or "40385711000001100" or "40387111000001105" => _manufacturerDisplayGamaleya,

            "40712911000001109" or "40713711000001104" or "40713011000001101" or "40712711000001107" => _manufacturerDisplayCanSino,

            "40872011000001104" or "40872511000001107" or "40872111000001103" or "40871911000001106"
                or "40506311000001105" or "40872311000001101" => _manufacturerDisplaySanofi,

            "42985911000001104" => _manufacturerDisplayModerna,
            "43111411000001101" or "43112711000001100" or "43113211000001101" => _manufacturerDisplayPfizer,

            "40483111000001109" => _manufacturerDisplaySerumInstitueOfIndia,

            _ => null // Existing behaviour
        };

    /// <summary>
    /// Only primary concepts have a dose. CominatyConceptSecondary and the secondary and tertiary
    /// Vaxzevria concepts are accepted by VaccineConceptToDisplay but throw here. Traced through:
    /// "PFIZER" gives CominatyConceptPrimary, which gives 0.3. "PFIZER_PAEDIATRIC" gives 0.2. Every
    /// other primary concept gives 0.5. The value is a double in millilitres.
    /// </summary>
    public static double VaccineConceptToDoseInMilliliters(string snomed) =>
        snomed switch
        {
            SnomedCodesForCOVIDVaccines.CominatyConceptPrimary => 0.3,
            SnomedCodesForCOVIDVaccines.CominatyPaediatricConceptPrimary => 0.2,
            SnomedCodesForCOVIDVaccines.VaxzevriaConceptPrimary => 0.5,
            SnomedCodesForCOVIDVaccines.SpikeVaxConceptPrimary => 0.5,
            SnomedCodesForCOVIDVaccines.JanssenVaccineCovid19AdsorbedSuspensionForInjectionPrimary => 0.5,
            SnomedCodesForCOVIDVaccines.Covifenz => 0.5,
            SnomedCodesForCOVIDVaccines.Nuvaxovid => 0.5,
            SnomedCodesForCOVIDVaccines.Valneva => 0.5,
            SnomedCodesForCOVIDVaccines.COVID19Sinopharm => 0.5,
            SnomedCodesForCOVIDVaccines.COVISHIELD => 0.5,
            SnomedCodesForCOVIDVaccines.COVID19VaccineVeroCell => 0.5,
            SnomedCodesForCOVIDVaccines.COVID19VaccineBbibp => 0.5,
            _ => throw new ArgumentOutOfRangeException($"Invalid snomed code: {snomed}"),
        };
}
