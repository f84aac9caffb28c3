/*
 * Exposes a stream of patient lists from screen search. Each emission is a complete immutable
 * array.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;
using System;

namespace valviRel.UI
{
    public interface IScreenSearchService
    {
        IObservable<ImmutableArray<PatientInfo>> GetObservableScreenSearchResults();
    }
}
