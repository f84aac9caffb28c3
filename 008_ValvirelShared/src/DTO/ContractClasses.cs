/*
 * Declares the request and response shapes exchanged with the API endpoints, mostly settable
 * properties with nullable values so that absent fields stay distinct from defaults. TimeSpanDto
 * and VersionDto convert to and from the framework TimeSpan and Version types. VersionDto also
 * gives value equality over all six of its numeric parts. The organisation classes share
 * OrganisationBaseDetails: the update request adds an optional id and system settings, while the
 * returned organisation has a non-nullable id.
 */
using Valvirel.Library.Extensions;

using System;
using System.Collections.Immutable;

//Classes that represent inputs and outputs of our API endpoints
namespace valviRel.Shared.DTO
{

  public class TimeSpanDto
  {
    /// <summary>
    /// Stores the full tick count, so one minute becomes Ticks = 600000000.
    /// </summary>
    public static TimeSpanDto FromTimeSpan(TimeSpan span)
    {
      return new TimeSpanDto
      {
        Ticks = span.Ticks
      };
    }

    public long? Ticks { get; set; }

    /// <summary>
    /// A missing tick count yields null rather than TimeSpan.Zero.
    /// </summary>
    public TimeSpan? ToTimeSpan()
    {
      if (!Ticks.HasValue)
      {
        return null;
      }

      return TimeSpan.FromTicks(Ticks.Value).AsNullable();
    }
  }

  public class VersionDto
  {
    /// <summary>
    /// Compares all six parts, including MajorRevision and MinorRevision, which ToString leaves
    /// out.
    /// </summary>
    protected bool Equals(VersionDto other)
    {
      return Major == other.Major && Minor == other.Minor && Build == other.Build && Revision == other.Revision && MajorRevision == other.MajorRevision && MinorRevision == other.MinorRevision;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
      {
        return false;
      }
      if (ReferenceEquals(this, obj))
      {
        return true;
      }
      // Requiring the exact same runtime type means a VersionDto never equals an instance of a
      // subclass, which keeps Equals symmetric.
      if (obj.GetType() != this.GetType())
      {
        return false;
      }
      return Equals((VersionDto)obj);
    }

    /// <summary>
    /// Folds the six parts in order using the multiplier 397, with a null part contributing 0.
    /// Unchecked lets the products wrap instead of throwing on overflow.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        int hashCode = (Major?.GetHashCode() ?? 0);
        hashCode = (hashCode * 397) ^ (Minor?.GetHashCode() ?? 0);
        hashCode = (hashCode * 397) ^ (Build?.GetHashCode() ?? 0);
        hashCode = (hashCode * 397) ^ (Revision?.GetHashCode() ?? 0);
        hashCode = (hashCode * 397) ^ (MajorRevision?.GetHashCode() ?? 0);
        hashCode = (hashCode * 397) ^ (MinorRevision?.GetHashCode() ?? 0);
        return hashCode;
      }
    }

    /// <summary>
    /// The static object.Equals used here returns true for two nulls and false for one null;
    /// otherwise it calls the override, so the operators never call themselves.
    /// </summary>
    public static bool operator ==(VersionDto left, VersionDto right)
    {
      return Equals(left, right);
    }

    public static bool operator !=(VersionDto left, VersionDto right)
    {
      return !Equals(left, right);
    }

    /// <summary>
    /// A null Version gives null. Components the Version was created without are copied as the -1
    /// it reports for them.
    /// </summary>
    public static VersionDto FromVersion(Version version)
    {
      if (version == null)
      {
        return null;
      }
      else
      {
        return new VersionDto
        {
          Major = version.Major,
          Minor = version.Minor,
          Build = version.Build,
          Revision = version.Revision,
          MajorRevision = version.MajorRevision,
          MinorRevision = version.MinorRevision
        };
      }
    }

    public int? Major { get; set; }

    public int? Minor { get; set; }

    public int? Build { get; set; }

    public int? Revision { get; set; }

    public int? MajorRevision { get; set; }

    public int? MinorRevision { get; set; }

    /// <summary>
    /// Null parts print as empty text, so a DTO with only Major = 1 renders as "1...".
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
    }

    /// <summary>
    /// Returns null unless Major, Minor, Build and Revision are all set; the two revision halves
    /// are not used.
    /// </summary>
    public Version ToVersion()
    {
      if (this.Major == null || this.Minor == null || this.Build == null || this.Revision == null)
      {
        return null;
      }

      return new Version(Major.Value, Minor.Value, Build.Value, Revision.Value);
    }
  }

  public class MachineDetails
  {
    public int? OrganisationId { get; set; }

    public string MachineIdentifier { get; set; }

    public string ComputerName { get; set; }

    public string ComputerLocation { get; set; }

    public string TelephoneExtension { get; set; }
  }

  public class OrganisationApproval
  {
    public int? OrganisationId
    {
      get;
      set;
    }

    public ImmutableArray<OrganisationUserStatus>? Users
    {
      get;
      set;
    }
  }

  public class OrganisationUserStatus
  {
    public UserResult User
    {
      get;
      set;
    }

    public OrganisationUserApprovalStatus Status
    {
      get;
      set;
    }

    public OrganisationUserRole Role
    {
      get;
      set;
    }

    public bool? OrganisationHasAdmins { get; set; }
  }

  public class UserResult
  {
    public string ValviRelUserId
    {
      get;
      set;
    }

    public string AnalyticsUserIdentifier
    {
      get;
      set;
    }

    public string FullName
    {
      get;
      set;
    }
  }

  public class OrganisationBaseDetails
  {
    public string Name
    {
      get;
      set;
    }

    [System.ComponentModel.DataAnnotations.Required]
    public string NationalCode
    {
      get;
      set;
    }

    public string AddressOne
    {
      get;
      set;
    }

    public string AddressTwo
    {
      get;
      set;
    }

    public string Town
    {
      get;
      set;
    }

    public string County
    {
      get;
      set;
    }

    public string Country
    {
      get;
      set;
    }

    public string PostCode
    {
      get;
      set;
    }

    public string PhoneNumber
    {
      get;
      set;
    }

    public int? AltatecCDB
    {
      get;
      set;
    }
  }

  /// <summary>
  /// Id is nullable here, unlike in ValviRelOrganisation, so the same request shape can arrive
  /// without an id.
  /// </summary>
  public class UpdateOrganisationRequest : OrganisationBaseDetails
  {
    public PrincipalSystemType? SystemType
    {
      get;
      set;
    }

    public string VisionRegion
    {
      get;
      set;
    }

    public int? Id
    {
      get;
      set;
    }
  }

  public class ValviRelOrganisation : OrganisationBaseDetails
  {
    public int Id
    {
      get;
      set;
    }
  }

  public class UserData
  {
    /// <summary>
    /// Nullable, so an absent value stays null and fails the Required check instead of reading as
    /// 0.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    public int? ValviRelOrgId { get; set; }

    public string MachineIdentifier { get; set; }

    public string WindowsUserName { get; set; }

    public PrincipalSystemConnectionType? ConnectionType { get; set; }

    public string PrincipalSystemUserName { get; set; }

    public string Role { get; set; }

    public string AltatecPartnerApiSecurityName { get; set; }

    public bool? HasActiveGpSoCPipeConnection { get; set; }

    public string AltatecGPSoCLogonName { get; set; }

    public string AltatecGPSoCDisplayName { get; set; }
  }

  public class FileUploadResponse
  {
    public string AttachmentId { get; set; }
  }

  public class FloreyEnrolmentFinishedNotification
  {
    public int? EnrolmentId { get; set; }
  }

}
