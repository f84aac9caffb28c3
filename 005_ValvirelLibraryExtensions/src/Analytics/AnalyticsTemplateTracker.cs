/*
 * Reports user interactions with message templates and questionnaires from the desktop app, under
 * the "Templates" context. Most methods make two _Track calls in a row: a name-based event taken
 * from Events through NameWithoutContext, then a UserAnalyticsEvent built for desktop with global
 * properties for a logged-in healthcare professional, mostly with AnalyticsTrackerScope.All. In
 * several methods the name-based event is tracked only when the product origin is the enum's
 * default value, while the desktop event is always tracked. The returned tracker is the result of
 * the last _Track call, and the result of the first is discarded.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions.Serilog;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsTemplateTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsTemplateTracker(IAnalyticsTracker tracker) : base(tracker, "Templates") { }

        /// <summary>
        /// Returns nothing, unlike the other public methods, and its desktop event goes to _Track
        /// without a scope argument. With a default product origin, both the name-based event and
        /// the desktop event are tracked, one after the other.
        /// </summary>
        public void TrackOpenedTemplateSelector(AnalyticPropertyValue.ProductOrigin productOrigin)
        {
            if (productOrigin == default(AnalyticPropertyValue.ProductOrigin))
            {
                _Track(Events.ComposeOpenedTemplateSelector.NameWithoutContext);
            }

            _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateSearch, EventObjectType.Tab, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ProductOrigin, productOrigin));
        }

        /// <summary>
        /// The name-based event reports only whether the filter came from the template browser, as
        /// a true/false "From Browser" flag. The desktop event carries the full app origin, the
        /// product origin, and the filter type as TemplateType.
        /// </summary>
        public IAnalyticsTracker TrackAppliedTemplateFilter(AnalyticPropertyValue.AppOrigin appOrigin, string filterType, AnalyticPropertyValue.ProductOrigin productOrigin)
        {
            if (productOrigin == default(AnalyticPropertyValue.ProductOrigin))
            {
                _Track(Events.ComposeFilterTemplates.NameWithoutContext,
                    AnalyticsProperties.Empty
                        .AddProperty("From Browser", appOrigin == AnalyticPropertyValue.AppOrigin.TemplateBrowser)
                        .AddProperty("Filter Type", filterType));
            }

            return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateType, EventObjectType.Button, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ProductOrigin, productOrigin)
                    .AddProperty(Properties.AppOrigin, appOrigin)
                    .AddProperty(Properties.TemplateType, filterType), AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// For example, a call with AppOrigin.TemplateBrowser and the default product origin tracks
        /// the name-based event with From Browser true. It then tracks the TemplateCreate link
        /// click, which carries both origins.
        /// </summary>
        public IAnalyticsTracker TrackCreateNewTemplate(AnalyticPropertyValue.AppOrigin appOrigin, AnalyticPropertyValue.ProductOrigin productOrigin )
        {
            if (productOrigin == default(AnalyticPropertyValue.ProductOrigin))
            {
                _Track(Events.ComposeCreateTemplate.NameWithoutContext,
                    AnalyticsProperties.Empty
                        .AddProperty("From Browser", appOrigin == AnalyticPropertyValue.AppOrigin.TemplateBrowser));
            }

            return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateCreate, EventObjectType.Link, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.AppOrigin, appOrigin)
                    .AddProperty(Properties.ProductOrigin, productOrigin), AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Tracks the name-based event only for the default product origin, and derives From
        /// Browser and Is Quick Reply from the app origin. templateTitle goes only into that event.
        /// Everything else is forwarded to _TrackSelectedTemplate as a TemplateOption menu item
        /// click.
        /// </summary>
        public IAnalyticsTracker TrackSelectedTemplateOption(AnalyticPropertyValue.AppOrigin origin, string templateName,
            string templateType, string templateTitle, bool isPresetTemplate, string templateGroup, AnalyticPropertyValue.ProductOrigin productOrigin, bool withMergeField)
        {
            if (productOrigin == default(AnalyticPropertyValue.ProductOrigin))
            {
                _Track(Events.ComposeSelectTemplate.NameWithoutContext,
                    AnalyticsProperties.Empty
                        .AddProperty("From Browser", origin == AnalyticPropertyValue.AppOrigin.TemplateBrowser)
                        .AddProperty("Is Quick Reply", origin == AnalyticPropertyValue.AppOrigin.QuickReply)
                        .AddProperty("Template Title", templateTitle)
                        .AddProperty("Template Type", templateType));
            }

            return _TrackSelectedTemplate(EventObjectName.TemplateOption, EventObjectType.MenuItem, origin, templateName, templateType, isPresetTemplate, templateGroup, productOrigin, withMergeField);
        }

        /// <summary>
        /// Has no name-based event. It fixes the product origin to SimpleMessage and withMergeField
        /// to false, and records a TemplateSelect button click.
        /// </summary>
        public IAnalyticsTracker TrackSelectedTemplate(AnalyticPropertyValue.AppOrigin origin, string templateName,
            string templateType, bool isPresetTemplate, string templateGroup)
            => _TrackSelectedTemplate(EventObjectName.TemplateSelect, EventObjectType.Button, origin, templateName,
                templateType, isPresetTemplate, templateGroup, AnalyticPropertyValue.ProductOrigin.SimpleMessage, false);

        /// <summary>
        /// The name-based event is tracked unconditionally here, with title and type. The desktop
        /// TemplateRemove event carries name and type instead of title.
        /// </summary>
        public IAnalyticsTracker TrackClearTemplate(string templateName, string templateType, string templateTitle)
        {
            _Track(Events.ComposeClearTemplate.NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddProperty("Template Title", templateTitle)
                    .AddProperty("Template Type", templateType));

            return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateRemove, EventObjectType.Button, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.TemplateName, templateName)
                    .AddProperty(Properties.TemplateType, templateType), AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// TrackTemplateUpdateCancel and TrackTemplateUpdateConfirm differ only in the event object
        /// name. Each tracks just the desktop event, with app origin and template type.
        /// </summary>
        public IAnalyticsTracker TrackTemplateUpdateCancel(AnalyticPropertyValue.AppOrigin appOrigin, string templateType)
            => _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateUpdateCancel, EventObjectType.Button, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.AppOrigin, appOrigin)
                    .AddProperty(Properties.TemplateType, templateType), AnalyticsTrackerScope.All);

        public IAnalyticsTracker TrackTemplateUpdateConfirm(AnalyticPropertyValue.AppOrigin appOrigin, string templateType)
            => _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateUpdateConfirm, EventObjectType.Button, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.AppOrigin, appOrigin)
                    .AddProperty(Properties.TemplateType, templateType), AnalyticsTrackerScope.All);

        /// <summary>
        /// The name-based event always fires with a "From Preview Button" flag. The desktop event
        /// then depends on the origin: any non-default origin is reported as a TemplatePreview link
        /// click, and the default origin as a TemplateBrowse button click. Both carry only the
        /// global properties.
        /// </summary>
        public IAnalyticsTracker TrackOpenedTemplateBrowser(AnalyticPropertyValue.AppOrigin origin)
        {
            _Track(Events.ComposeOpenedTemplateBrowser.NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddProperty("From Preview Button", origin == AnalyticPropertyValue.AppOrigin.PreviewButton));

            // Built once and shared by both branches below, since only one of them runs.
            var analyticsProperties = AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn);

            if (origin != default(AnalyticPropertyValue.AppOrigin))
            {
                return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplatePreview, EventObjectType.Link, EventAction.Click), analyticsProperties, AnalyticsTrackerScope.All);
            }

            return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateBrowse, EventObjectType.Button, EventAction.Click), analyticsProperties, AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Pairs the name-based close event with a TemplateBrowseBack button click that carries
        /// only the global properties.
        /// </summary>
        public IAnalyticsTracker TrackClosedTemplateBrowser()
        {
            _Track(Events.ComposeClosedTemplateBrowser.NameWithoutContext);

            return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateBrowseBack, EventObjectType.Button, EventAction.Click), AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn), AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The questionnaire name goes under a literal "Questionnaire Name" key in the name-based
        /// event, and under Properties.QuestionnaireName in the desktop event.
        /// </summary>
        public IAnalyticsTracker TrackViewQuestionnaire(string questionnaireName)
        {
            _Track(Events.ComposeViewQuestionnaire.NameWithoutContext, AnalyticsProperties.Empty.AddProperty("Questionnaire Name", questionnaireName));

            return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.QuestionnaireTemplateView, EventObjectType.Button, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.QuestionnaireName, questionnaireName), AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Same shape as TrackViewQuestionnaire, but reported as a QuestionnaireTemplatePreview
        /// click.
        /// </summary>
        public IAnalyticsTracker TrackPreviewQuestionnaire(string questionnaireName)
        {
            _Track(Events.ComposePreviewQuestionnaire.NameWithoutContext, AnalyticsProperties.Empty.AddProperty("Questionnaire Name", questionnaireName));

            return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.QuestionnaireTemplatePreview, EventObjectType.Button, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.QuestionnaireName, questionnaireName), AnalyticsTrackerScope.All);

        }
        /// <summary>
        /// Tracks the name-based event, then an UpgradeToPlus button click with no properties
        /// beyond the global ones.
        /// </summary>
        public IAnalyticsTracker TrackUpgradeToPlus()
        {
            _Track(Events.ComposeUpgradeToPlus.NameWithoutContext);

            return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.UpgradeToPlus, EventObjectType.Button, EventAction.Click),
                    AnalyticsProperties
                        .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional,
                            EventUserLoggedInStatus.LoggedIn), AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Shared builder for both template selection methods. Template name and group are kept
        /// only for preset templates, and TemplateName is left null for AddPropertyIfValueNotNull
        /// otherwise. A missing or blank group then becomes "None", so a non-preset template always
        /// reports TemplateGroup "None".
        /// </summary>
        private IAnalyticsTracker _TrackSelectedTemplate(EventObjectName eventObject, EventObjectType objectType, AnalyticPropertyValue.AppOrigin origin,
            string templateName, string templateType, bool isPresetTemplate, string templateGroup, AnalyticPropertyValue.ProductOrigin productOrigin, bool withMergeField)
        {
            // Order matters here. The "None" fallback on the group must run after the preset
            // check; if it ran first, a non-preset template would end with a null group instead of
            // "None".
            templateGroup = isPresetTemplate ? templateGroup : null;
            templateName = isPresetTemplate ? templateName : null;
            templateGroup = templateGroup.IsNullEmptyOrWhiteSpace() ? "None" : templateGroup;

            return _Track(UserAnalyticsEvent.CreateForDesktop(eventObject, objectType, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(3, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.AppOrigin, origin)
                    .AddPropertyIfValueNotNull(Properties.TemplateName, templateName)
                    .AddPropertyIfValueNotNull(Properties.TemplateGroup, templateGroup)
                    .AddProperty(Properties.TemplateType, templateType)
                    .AddProperty(Properties.IsPresetTemplate, isPresetTemplate)
                    .AddProperty(Properties.ProductOrigin, productOrigin)
                    .AddProperty(Properties.WithMergeField, withMergeField), AnalyticsTrackerScope.All);
        }
    }
}
