using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI;
using Valvirel.Library.Extensions;

namespace valviRel.Host.Services
{
    /// <summary>
    /// Reads the screen once per subscription (OCR where the machine supports it) and looks up
    /// each valid NHS number found in it in the clinical system.
    /// </summary>
    public class ScreenSearchService : IScreenSearchService
    {
        private static readonly Regex _nhsNumberPattern = new(@"\b\d{3}[ -]?\d{3}[ -]?\d{4}\b");

        private readonly IScreenGrabServiceFactory _screenGrabServiceFactory;
        private readonly IClinicalSystemService _clinicalSystemService;

        public ScreenSearchService(IScreenGrabServiceFactory screenGrabServiceFactory, IClinicalSystemService clinicalSystemService)
        {
            _screenGrabServiceFactory = screenGrabServiceFactory;
            _clinicalSystemService = clinicalSystemService;
        }

        public IObservable<ImmutableArray<PatientInfo>> GetObservableScreenSearchResults() => Observable.FromAsync(_SearchScreen);

        private async Task<ImmutableArray<PatientInfo>> _SearchScreen()
        {
            var searchType = _clinicalSystemService.GetSupportedSearchType();
            if (searchType is not (SearchType.QueryString or SearchType.Structured))
                return ImmutableArray<PatientInfo>.Empty;

            var text = await _screenGrabServiceFactory.GetService().GetTextFromScreen();
            return _nhsNumberPattern.Matches(text ?? string.Empty).Cast<Match>()
                .Select(match => NhsNumberHelper.FromDisplay(match.Value))
                .Where(nhsNumber => nhsNumber != null)
                .Distinct()
                .SelectMany(nhsNumber =>
                {
                    var result = _clinicalSystemService.SearchPatients(searchType == SearchType.Structured
                        ? new SearchParamsStructured(nhsNumber, null, null)
                        : new SearchParamsQuery(nhsNumber));
                    return result.Success ? result.Result : ImmutableArray<PatientInfo>.Empty;
                })
                .ToImmutableArray();
        }
    }
}
