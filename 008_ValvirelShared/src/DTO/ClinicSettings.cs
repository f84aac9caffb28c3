/*
 * Settings returned per clinic as a feature list plus individual values. Each read of an Empty
 * property builds a new instance whose feature array is empty rather than default.
 */
using System.Collections.Immutable;

namespace valviRel.Shared.DTO
{
  public class SettingsFeaturesBase
  {
    // This can not be null
    public ImmutableArray<Feature> Features { get; set; }
  }
  public class FlemingSettings : SettingsFeaturesBase
  {
    public static FlemingSettings Empty
    {
      get
      {
        return new FlemingSettings() { Features = ImmutableArray<Feature>.Empty };
      }
    }
    public bool IsApprovedUser { get; set; }
  }

  public class ChainSettings : SettingsFeaturesBase
  {
    public static ChainSettings Empty
    {
      get
      {
        return new ChainSettings { Features = ImmutableArray<Feature>.Empty };
      }
    }
    public int? TextMessageLengthLimit { get; set; }
    public string PatientAdviceSignOff { get; set; }
  }

  public class Feature
  {
    public string Name { get; set; }
    /// <summary>
    /// Nullable, so a feature can be listed while its state is left unset.
    /// </summary>
    public bool? IsEnabled { get; set; }
  }

}
