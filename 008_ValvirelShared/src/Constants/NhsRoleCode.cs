/*
 * Maps organisation role names to role code strings and checks a code against fixed trust and
 * pharmacy groups.
 */
using System.Linq;

namespace valviRel.Shared.Constants
{
   public static class NhsRoleCode
   {
      public const string ClinicalNetwork = "RO102";
      public const string CancerNetwork = "RO103";
      public const string CareTrust = "RO107";
      public const string CareTrustSite = "RO108";
      public const string MilitaryHospital = "RO150";
      public const string NorthernIrelandHealthAndSocialCareTrust = "RO154";
      public const string OpticalSite = "RO167";
      public const string PathologyLab = "RO173";
      public const string PrescribingCostCentre = "RO177";
      public const string PharmacyHeadquarter = "RO181";
      public const string Pharmacy = "RO182";
      public const string PharmacySite = "RO280";
      public const string SpecialHealthAuthority = "RO189";
      public const string NhsTrust = "RO197";
      public const string NhsTrustSite = "RO198";
      public const string NonNhsOrganisation = "RO157";

      /// <summary>
      /// Only eight codes count as trust codes; CareTrustSite, NhsTrustSite, OpticalSite,
      /// PrescribingCostCentre and NonNhsOrganisation are left out.
      /// </summary>
      public static readonly string[] TrustRoleCodes =
      {
         ClinicalNetwork,
         CancerNetwork,
         CareTrust,
         MilitaryHospital,
         NorthernIrelandHealthAndSocialCareTrust,
         PathologyLab,
         SpecialHealthAuthority,
         NhsTrust,
      };

      private static readonly string[] PharmacyRoleCodes =
      {
         Pharmacy,
         PharmacySite,
         PharmacyHeadquarter,
      };

      /// <summary>
      /// Exact, case-sensitive match, so "ro197" or " RO197" is not recognised, and null returns
      /// false.
      /// </summary>
      public static bool IsTrustRoleCode(string roleCode) => TrustRoleCodes.Contains(roleCode);
      public static bool IsPharmacyRoleCode(string roleCode) => PharmacyRoleCodes.Contains(roleCode);
   }
}
