/*
 * Turns either an analytics call or a Serilog LogEvent into one display row: the time, a
 * description, a brush, and key/value properties. Two static factories format the input and call
 * the private constructor. The constructor sets up lazily built text for the details columns and
 * for filtering. Details are exposed only while _showDetails is true, and SetShowDetails toggles
 * that flag and raises change notifications. MatchesFilter searches a lowercased copy of the
 * description, keys and values.
 */
using Valvirel.Library.Extensions;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Media;

namespace valviRel.UI.Events
{
  public class EventViewModel : ViewModelBase
  {
    /// <summary>
    /// Built on first use from the properties plus any exception, so the joined strings cost
    /// nothing until details or filtering are needed.
    /// </summary>
    private readonly Lazy<string> _detailsKeys;
    private readonly Lazy<string> _detailsValues;
    private readonly Lazy<ImmutableArray<string>> _lowerFilterProperties;
    private bool _showDetails;
    /// <summary>
    /// Joins the event name, the indented properties and the indented metrics with newlines,
    /// dropping blank sections. For example, "Open" with properties {a: "1"} and no metrics gives
    /// "Open\n  a: 1". The level key (null, true) marks an analytics row, and its Properties array
    /// is empty.
    /// </summary>
    public static EventViewModel CreateFromAnalytics(
      string eventName,
      ImmutableDictionary<string, string> properties,
      ImmutableDictionary<string, double> metrics,
      bool showDetails)
    {
      var now = DateTimeOffset.Now;
      var description = new string[3]
      {
        eventName,
        _Describe(properties, x => "  " + x.Key + ": " + x.Value),
        _Describe(metrics, x => string.Format("  {0}: {1}", x.Key, x.Value))
      }.WhereNot(x => x.IsNullEmptyOrWhiteSpace()).ToJoinedWithNewline();
      return new EventViewModel(new ValueTuple<LogEventLevel?, bool>(null, true), now.ToString("T"), description, ImmutableArray<ValueTuple<string, string>>.Empty, null, showDetails, BrushesHelper.Yellow.Intensity25);
    }

    public static EventViewModel CreateFromLog(LogEvent log, bool showDetails)
    {
      // Maps each Serilog level to a row colour. An undefined level value throws
      // ArgumentOutOfRangeException.
      SolidColorBrush ToBrush(LogEventLevel logLevel)
      {
        switch(logLevel)
        {
          case LogEventLevel.Verbose:
            return BrushesHelper.Green.Intensity100;
          case LogEventLevel.Debug:
            return BrushesHelper.Green.Intensity50;
          case LogEventLevel.Information:
            return BrushesHelper.GreyScale.Metal;
          case LogEventLevel.Warning:
            return BrushesHelper.Orange.Intensity100;
          case LogEventLevel.Error:
            return BrushesHelper.Red.Intensity100;
          case LogEventLevel.Fatal:
            return BrushesHelper.GreyScale.Zinc;
          default:
            throw new ArgumentOutOfRangeException("logLevel", logLevel, null);
        }
      }

      var when = log.Timestamp.ToString("T");
      var description = log.RenderMessage();
      // Each property value is turned into text through its ToString.
      var properties = log.Properties.ToImmutableArray(x => new ValueTuple<string, string>(x.Key, x.Value.ToString()));
      // The level key is (log.Level, false), and the level colour is drawn at half opacity.
      return new EventViewModel(new ValueTuple<LogEventLevel?, bool>(log.Level, false), when, description, properties, log.Exception, showDetails, BrushesHelper.WithAlpha(ToBrush(log.Level), .5f));
    }

    private EventViewModel(
      ValueTuple<LogEventLevel?, bool> levelKey,
      string when,
      string description,
      ImmutableArray<ValueTuple<string, string>> properties,
      Exception exception,
      bool showDetails,
      Brush brush)
    {
      LevelKey = levelKey;
      When = when;
      Description = description;
      Properties = properties;
      Brush = brush;
      _showDetails = showDetails;
      // Any exception is added to the details and filter data under the key "Exception". It is not
      // added to Properties.
      var propsAndExceps = exception != null ? properties.Add(new ValueTuple<string, string>(nameof (Exception), exception.ToString())) : properties;
      _detailsKeys = LazyHelper.Create(() => propsAndExceps.Select(x => x.Item1).ToJoinedWithNewline(), true);
      _detailsValues = LazyHelper.Create(() => propsAndExceps.Select(x => x.Item2).ToJoinedWithNewline(), true);
      // Holds the lowercased description followed by each key and value. For example, a row with
      // one property gives three strings.
      _lowerFilterProperties = LazyHelper.Create(() => ImmutableArray.Create(description.ToLower()).AddRange(propsAndExceps.SelectMany(x => new string[2]
      {
        x.Item1,
        x.Item2
      }).Select(x => x.ToLower())), true);
    }

    public ValueTuple<LogEventLevel?, bool> LevelKey { get; }

    public string When { get; }

    public string Description { get; }

    public ImmutableArray<ValueTuple<string, string>> Properties { get; }

    public Brush Brush { get; }

    /// <summary>
    /// Null while details are hidden, so the lazy text is built only once details are shown.
    /// </summary>
    public string DetailsKeys => _showDetails ? _detailsKeys.Value : null;

    public string DetailsValues => _showDetails ? _detailsValues.Value : null;

    /// <summary>
    /// Returns early when the value is unchanged. Otherwise it raises notifications for both
    /// details properties so bound views re-read them.
    /// </summary>
    public void SetShowDetails(bool showDetails)
    {
      if(_showDetails == showDetails)
        return;
      _showDetails = showDetails;
      OnPropertyChangedExplicit(nameof (DetailsKeys));
      OnPropertyChangedExplicit(nameof (DetailsValues));
    }

    private static string _Describe<TKey, TValue>(
      ImmutableDictionary<TKey, TValue> metrics,
      Func<KeyValuePair<TKey, TValue>, string> fnDisplay)
    {
      // A null or empty dictionary gives "", which CreateFromAnalytics then drops as blank.
      if(metrics == null || !metrics.Any())
        return "";
      return metrics.Select(fnDisplay).ToJoinedWithNewline();
    }

    /// <summary>
    /// The filter is not lowercased here, so it must be lowercase to match. An empty filter matches
    /// every row, because the list always holds at least the description.
    /// </summary>
    public bool MatchesFilter(string filter) => _lowerFilterProperties.Value.Any(p => p.Contains(filter));
  }
}
