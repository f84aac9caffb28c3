/*
 * Feeds a searchable menu with message templates that are grouped into headed, ordered sections.
 * The base receives the template stream, the apply action, the selected template taken from the
 * message state, and the manage action. A separate subscription to the message state stores the
 * organisation name and refreshes the search, because one heading's text depends on that name.
 * Filtering matches the search against titles, sources and folder names, then groups templates by
 * section, then by folder path. Clicking an item records an analytics event before it invokes the
 * selection callback.
 */
namespace valviRel.UI.MessagePatient
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Valvirel.Library.Extensions;
    using Valvirel.Library.Extensions.Analytics;
    using Compose;
    using ServiceLayer.Entities;
    using ServiceLayer.Services;
    using UI.Shared;

    public class MessageTemplateSelectorViewModel : SearchableMenuViewModel<MessageTemplate>
    {
        /// <summary>
        /// Used in the organisation section heading; it stays null until the first message state
        /// arrives, which gives a heading of just " templates".
        /// </summary>
        private string? _organisationName;

        /// <summary>
        /// Shared by every template item's click handler to record which template was chosen.
        /// </summary>
        private readonly Valvirel.Library.Extensions.Analytics.Trackers.AnalyticsTemplateTracker _templateTracker = DesktopAnalytics
            .Tracker
            .Templates();

        public MessageTemplateSelectorViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IObservable<ImmutableArray<MessageTemplate>> obsAllItems,
            Action<MessageTemplate> fnApplyItem,
            IObservable<MessagePatientState> obsMessageState,
            Func<Task> fnOpenManage,
            string? placeholderText = null)
            : base(
                schedulerProvider,
                obsAllItems,
                fnApplyItem,
                obsMessageState.Select(x => x.MessagesState.SelectedMessageTemplate),
                fnOpenManage,
                placeholderText ?? "Search for a template or Florey Questionnaire",
                "Manage templates...")
        {
            // The organisation name changes the heading text, so each new state triggers a new
            // search to rebuild the headings.
            this._RegisterSubscription(obsMessageState.Subscribe(x =>
            {
                this._organisationName = x.MessagesState.OrganisationName;
                this._OnDataChangeRefreshAutoCompleteSearch();
            }));
        }


        protected override string GetTitle(MessageTemplate data)
        {
            return data.Title;
        }

        protected override ImmutableArray<SearchableMenuItemViewModel> _FilterItemsToDisplay(
            ImmutableArray<MessageTemplate> allItems,
            string search,
            Action<MessageTemplate>? fnSelectTemplate)
        {
            return allItems
                .FilterWithSearches(
                    z => new[] { z.Title, z.Source.ToString() }.Concat(z.Path.Folders.Select(y => y.Name)).ToImmutableArray(),
                    search)
                .GroupBy(mt =>
                {
                    var header = _GetHeader(mt, this._organisationName);
                    // The key pairs the header with a sort order. The custom template has an empty
                    // header and order -1, so it comes before User (1), Organisation (2) and the
                    // other sources (3). Headers that share an order, such as valviRel and Florey,
                    // form separate groups, and the stable OrderBy keeps them in first-appearance
                    // order.
                    return (highLevelFolder: header, order: header.Item1 == string.Empty ? -1 : _GetOrder(mt.Source));
                })
                .OrderBy(x => x.Key.order)
                .ToImmutableArrayMany((x) =>
                {
                    var headerFolder = x.Key.highLevelFolder;
                    // Builds the section's heading rows from the header text and its flag, and
                    // then appends the subsections to them.
                    var currentHeadingView = _GenerateHeading(headerFolder.Item1, headerFolder.Item2);
                    var builder = currentHeadingView.ToBuilder();

                    // Inside a section, templates are split again by their displayed folder path,
                    // and these subgroups are ordered by that path text.
                    foreach (var nestedGrouping in x
                                     .GroupBy(y => y.Path.GetDisplay())
                                     .OrderBySafe(d => d.Key))
                    {
                        var subHeading = _GenerateSubHeading(nestedGrouping.Key);

                        // Within each path, templates are ordered with the source-and-title
                        // comparer before being turned into menu items.
                        var templateItems = nestedGrouping.OrderBy(template => template, MessageTemplateSourceAndTitleComparer.Instance)
                            .ToImmutableArray(template =>
                            {
                                // Every template except the custom one gets a tracked item; the
                                // custom one gets a no-template entry below.
                                if (template.Id != valviRel.Domain.MultiMessageTemplate.CustomTemplate.Id)
                                {
                                    // Pathway titles get a prefix so they stand apart from
                                    // Valvirel templates under the same heading.
                                    var title = template.Source == MessageTemplate.MessageTemplateSource.Pathway
                                        ? $"Pathway - {template.Title}"
                                        : template.Title;

                                    void OnClickAction()
                                    {
                                        var templateType = Compose.TemplateSelectorHelpers.GetTemplateType(template.Source);
                                        this._templateTracker.TrackSelectedTemplateOption(
                                            Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue.AppOrigin.Desktop,
                                            template.Title,
                                            template.Source.GetAnalyticsName(),
                                            templateType,
                                            template.Source != MessageTemplate.MessageTemplateSource.User &&
                                            template.Source != MessageTemplate.MessageTemplateSource.Organisation,
                                            template.Path.GetDisplay(),
                                            Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue.ProductOrigin.None,
                                            withMergeField: false);

                                        // Selection happens only after the analytics event has
                                        // been recorded.
                                        fnSelectTemplate?.Invoke(template);
                                    }

                                    var searchableMenuItemViewModel = SearchableMenuItemViewModel.CreateMessageTemplate(
                                        title,
                                        OnClickAction,
                                        enabled: template.FloreyAvailabilityState?.IsAvailable() ?? true);

                                    return searchableMenuItemViewModel;
                                }
                                else
                                {
                                    // Selecting the custom template invokes the callback directly
                                    // and records no analytics event.
                                    return SearchableMenuItemViewModel.CreateNoMessageTemplate(
                                        template.Title,
                                        () => fnSelectTemplate?.Invoke(template));
                                }
                            });

                        builder.AddRange(subHeading);
                        builder.AddRange(templateItems);
                    }

                    // Each section flattens into its heading rows, then each path subheading
                    // followed by that path's templates.
                    return builder.AsEnumerable();
                });
        }


        /// <summary>
        /// Returns the section title and a flag that is false in every case. A ValviRel or Pathway
        /// template with the custom template's Id gets an empty title, which the filter treats as
        /// the first section. Any source not listed here, None included, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static (string highLevelFolder, bool sectionHeading) _GetHeader(
            MessageTemplate messageTemplate,
            string organisationName)
        {
            switch (messageTemplate.Source)
            {
                case MessageTemplate.MessageTemplateSource.User:
                    return ("My templates", false);
                case MessageTemplate.MessageTemplateSource.Organisation:
                case MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey:
                    return ($"{organisationName} templates", false);
                case MessageTemplate.MessageTemplateSource.ValviRel:
                case MessageTemplate.MessageTemplateSource.Pathway:
                    return (messageTemplate.Id == valviRel.Domain.MultiMessageTemplate.CustomTemplate.Id ? "" : "valviRel templates", false);
                case MessageTemplate.MessageTemplateSource.Florey:
                    return ("Florey Questionnaires", false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(messageTemplate.Source), messageTemplate.Source, null);
            }
        }

        /// <summary>
        /// Section sort order: None 0, User 1, Organisation and custom organisation Florey 2, and
        /// ValviRel, Pathway and Florey 3. Any other value throws.
        /// </summary>
        private static int _GetOrder(MessageTemplate.MessageTemplateSource source)
        {
            switch (source)
            {
                case MessageTemplate.MessageTemplateSource.None:
                    return 0;
                case MessageTemplate.MessageTemplateSource.User:
                    return 1;
                case MessageTemplate.MessageTemplateSource.Organisation:
                case MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey:
                    return 2;
                case MessageTemplate.MessageTemplateSource.ValviRel:
                case MessageTemplate.MessageTemplateSource.Pathway:
                case MessageTemplate.MessageTemplateSource.Florey:
                    return 3;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
    }
}
