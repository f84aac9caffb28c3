/*
 * Declares observables of tooltips: a single tooltip, the full set, and the terms and conditions
 * tooltip.
 */
using System;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Interfaces
{
  public interface IToolTipsService
  {
    IObservable<ToolTip> GetObservableToolTip();
    IObservable<ImmutableArray<ToolTip>> GetObservableAllToolTips();
    IObservable<ToolTip> GetObservableTermsAndConditionsTooltip();
  }
}
