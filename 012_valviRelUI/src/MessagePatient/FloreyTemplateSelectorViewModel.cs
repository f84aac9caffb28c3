/*
 * Builds a searchable questionnaire menu. It passes fixed prompt text and flags to the shared
 * searchable-menu base. For each search it turns the current template list into rows, each folder
 * path getting a heading followed by the templates under it.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    public class FloreyTemplateSelectorViewModel : SearchableMenuViewModel<FloreyTemplate>
    {
        public FloreyTemplateSelectorViewModel(IDesktopSchedulerProvider schedulerProvider, IObservable<ImmutableArray<FloreyTemplate>> obsAllItems, Action<FloreyTemplate> fnApplyItem, IObservable<FloreyTemplate> obsSelectedItem, Func<System.Threading.Tasks.Task> suggestNewFlorey)
            : base(schedulerProvider, obsAllItems,
                fnApplyItem, obsSelectedItem, suggestNewFlorey, "Click to search questionnaires, e.g. Asthma", "Suggest a new Florey...", null, 0d, false, true, false) { }

        /// <summary>
        /// Row text and the title search term both come from the template title.
        /// </summary>
        protected override string GetTitle(FloreyTemplate data) => data.Title;

        /// <summary>
        /// A template matches on its title or any of its folder names. Matches are grouped by path
        /// display text in first-seen order, and each group becomes a heading plus one row per
        /// template. Each row carries the template's availability result, and its click invokes the
        /// selection callback null-conditionally.
        /// </summary>
        protected override ImmutableArray<SearchableMenuItemViewModel> _FilterItemsToDisplay(ImmutableArray<FloreyTemplate> allItems, string search, Action<FloreyTemplate> fnSelectTemplate)
            => allItems.FilterWithSearches(z => ImmutableArray.ToImmutableArray(new[] { z.Title }.Concat(z.Path.Folders.Select(y => y.Name))), search).GroupBy(fmt => fmt.Path.GetDisplay())
                .ToImmutableArrayMany(g => _GenerateHeading(g.Key, false).AddRange(g.ToImmutableArray(x =>
                    SearchableMenuItemViewModel.CreateMessageTemplate(GetTitle(x), () => fnSelectTemplate?.Invoke(x), x.Availability.IsAvailable()))));
    }
}
