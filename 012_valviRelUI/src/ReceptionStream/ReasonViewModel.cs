/*
 * Turns a ReasonForCalling into bindable view models: the reason text, one section model per
 * section, and an Edit button. Pressing Edit first records an analytics event for that reason,
 * then returns the supplied callback's task for the same ReasonForCalling. Each section drops its
 * heading for Comment sections and joins its detail lines into a single segment list.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStream
{
  public class ReasonViewModel : ViewModelBase, IReasonViewModel
  {
    private string _reason;
    public ReasonViewModel(ReasonForCalling reason, Func<ReasonForCalling, Task> fnOnSuggestEdit)
    {
      _reason = reason.Reason;
      ReasonInfo = reason.Sections.ToImmutableArray(_ToReasonSectionViewModel);
      SuggestEditButton =
        new ButtonViewModel(new AsyncRelayCommand(() =>
        {
          DesktopAnalytics.Tracker.Content().TrackStartedEditCard(reason.Reason, "Edit button on card");
          return fnOnSuggestEdit(reason);

        }), true, "Edit");
    }

    public string Reason
    {
      get => _reason;
      set => SetProperty(ref _reason, value);
    }


    public ImmutableArray<ReasonSectionViewModel> ReasonInfo { get; }
    public ButtonViewModel SuggestEditButton { get; }

    private ReasonSectionViewModel _ToReasonSectionViewModel(ReasonSectionInfo section)
    {
      return new ReasonSectionViewModel(section);
    }
  }

  public class ReasonSectionViewModel : ViewModelBase
  {
    private string _heading;
    public ReasonSectionViewModel(ReasonSectionInfo section)
    {
      _heading = section.Type == ReasonInfoType.Comment ? null : section.Heading;
      // Each detail is a segment sequence, and the unseeded Aggregate joins neighbours pairwise
      // with a newline text segment, so details A, B and C become A, "\n", B, "\n", C. With no
      // seed, Details must hold at least one entry.
      Details = section.Details.Select(x => x.AsEnumerable()).Aggregate((x, y) => x.ConcatItems(TextSegment.CreateTextOnly("\n")).Concat(y)).ToImmutableArray(TextSegmentViewModel.FromTextSegment);
    }
    public string Heading
    {
      get => _heading;
      set => SetProperty(ref _heading, value);
    }
    public ImmutableArray<TextSegmentViewModel> Details { get; }
  }

}
