/*
 * Records template-related user actions, mostly as two events per action: an older event taken
 * from the Events catalogue with plain string properties, and a structured desktop
 * UserAnalyticsEvent built from EventObjectName, EventObjectType and EventAction with global
 * properties attached. Several methods send the older event only when the product origin is
 * SimpleMessage, so other origins produce just the structured one. Methods returning
 * IAnalyticsTracker hand back the result of the structured _Track call, and the older call's
 * result is discarded. Both template-selection methods share _TrackSelectedTemplate, which
 * normalises template name and group before they are attached.
 */
using static Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
  public class AnalyticsTemplateTracker : AnalyticsTrackerWithContextBase
  {
    /// <summary>
    /// Supplies "Templates" as the context string held by the base class; the older events below
    /// are passed by their NameWithoutContext rather than a full name.
    /// </summary>
    public AnalyticsTemplateTracker(IAnalyticsTracker tracker) : base(tracker, "Templates")
    {
    }

    /// <summary>
    /// Sends the older selector event only for SimpleMessage, then always sends the TemplateSearch
    /// tab click. The first argument to CreateWithGlobalProperties is the event version (named
    /// eventVersion in the WebView2 tracker), here 2. Unlike most methods in this class it returns
    /// nothing.
    /// </summary>
    public void TrackOpenedTemplateSelector(ProductOrigin productOrigin)
    {
      if (productOrigin is ProductOrigin.SimpleMessage) _Track(Events.ComposeOpenedTemplateSelector.NameWithoutContext);

      _Track(UserAnalyticsEvent.CreateForDesktop(
              EventObjectName.TemplateSearch,
              EventObjectType.Tab,
              EventAction.Click),
            AnalyticsProperties.CreateWithGlobalProperties(
                2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
              )
              .AddProperty(Properties.ProductOrigin, productOrigin)
      );
    }

    /// <summary>
    /// filterType is sent twice, as "Filter Type" on the older event and as TemplateType on the
    /// structured one. "From Browser" is true only when appOrigin is TemplateBrowser, while the
    /// structured event carries the full AppOrigin value, at event version 3.
    /// </summary>
    public IAnalyticsTracker TrackAppliedTemplateFilter(AppOrigin appOrigin, string filterType, ProductOrigin productOrigin)
    {
      if (productOrigin is ProductOrigin.SimpleMessage)
        _Track(Events.ComposeFilterTemplates.NameWithoutContext,
          AnalyticsProperties.Empty
            .AddProperty("From Browser", appOrigin is AppOrigin.TemplateBrowser)
            .AddProperty("Filter Type", filterType)
        );

      return _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateType, EventObjectType.Button, EventAction.Click),
        AnalyticsProperties.CreateWithGlobalProperties(
            3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
          )
          .AddProperty(Properties.ProductOrigin, productOrigin)
          .AddProperty(Properties.AppOrigin, appOrigin)
          .AddProperty(Properties.TemplateType, filterType)
      );
    }

    /// <summary>
    /// Same two-event pattern as filtering: the older event records only whether the template
    /// browser was the origin, while the TemplateCreate link click carries both origins at version
    /// 2.
    /// </summary>
    public IAnalyticsTracker TrackCreateNewTemplate(AppOrigin appOrigin, ProductOrigin productOrigin)
    {
      if (productOrigin is ProductOrigin.SimpleMessage)
        _Track(Events.ComposeCreateTemplate.NameWithoutContext,
          AnalyticsProperties.Empty
            .AddProperty("From Browser", appOrigin is AppOrigin.TemplateBrowser)
        );

      return _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateCreate, EventObjectType.Link, EventAction.Click),
        AnalyticsProperties.CreateWithGlobalProperties(
            2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
          )
          .AddProperty(Properties.AppOrigin, appOrigin)
          .AddProperty(Properties.ProductOrigin, productOrigin)
      );
    }

    /// <summary>
    /// Menu-item path for picking a template. For SimpleMessage the older event records whether the
    /// origin was the template browser or quick reply, plus title and type; templateTitle appears
    /// only there, and the structured event goes through _TrackSelectedTemplate with TemplateOption
    /// and MenuItem.
    /// </summary>
    public IAnalyticsTracker TrackSelectedTemplateOption(
        AppOrigin origin,
        string templateName, string templateType, string templateTitle, bool isPresetTemplate,
        string templateGroup, ProductOrigin productOrigin, bool withMergeField
      )
    {
      if (productOrigin is ProductOrigin.SimpleMessage)
        _Track(Events.ComposeSelectTemplate.NameWithoutContext,
          AnalyticsProperties.Empty
            .AddProperty("From Browser", origin is AppOrigin.TemplateBrowser)
            .AddProperty("Is Quick Reply", origin is AppOrigin.QuickReply)
            .AddProperty("Template Title", templateTitle)
            .AddProperty("Template Type", templateType)
        );

      return _TrackSelectedTemplate(
        EventObjectName.TemplateOption, EventObjectType.MenuItem,
        origin, templateName, templateType, isPresetTemplate, templateGroup,
        productOrigin, withMergeField
      );
    }

    /// <summary>
    /// Button path for picking a template: no older event is sent, and productOrigin is fixed to
    /// SimpleMessage and withMergeField to false, so the TemplateSelect event always reports those
    /// two values.
    /// </summary>
    public IAnalyticsTracker TrackSelectedTemplate(AppOrigin origin, string templateName, string templateType, bool isPresetTemplate, string templateGroup)
    {
      return _TrackSelectedTemplate(
        EventObjectName.TemplateSelect, EventObjectType.Button,
        origin, templateName, templateType, isPresetTemplate, templateGroup,
        ProductOrigin.SimpleMessage, withMergeField: false
      );
    }

    /// <summary>
    /// Sends the older clear event on every call, with no product-origin check, then the
    /// TemplateRemove button click at version 1; templateTitle goes only to the older event and
    /// templateName only to the structured one.
    /// </summary>
    public IAnalyticsTracker TrackClearTemplate(string templateName, string templateType, string templateTitle)
    {
      _Track(Events.ComposeClearTemplate.NameWithoutContext,
        AnalyticsProperties.Empty
          .AddProperty("Template Title", templateTitle)
          .AddProperty("Template Type", templateType)
      );

      return _Track(
          UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateRemove, EventObjectType.Button, EventAction.Click),
          AnalyticsProperties.CreateWithGlobalProperties(
              1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
            )
            .AddProperty(Properties.TemplateName, templateName)
            .AddProperty(Properties.TemplateType, templateType)
        );
    }

    public IAnalyticsTracker TrackTemplateUpdateCancel(AppOrigin appOrigin, string templateType)
    {
      return _Track(
          UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateUpdateCancel, EventObjectType.Button, EventAction.Click),
          AnalyticsProperties.CreateWithGlobalProperties(
              1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
            )
            .AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.TemplateType, templateType)
        );
    }

    public IAnalyticsTracker TrackTemplateUpdateConfirm(AppOrigin appOrigin, string templateType)
    {
      return _Track(
          UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateUpdateConfirm, EventObjectType.Button, EventAction.Click),
          AnalyticsProperties.CreateWithGlobalProperties(
              1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
            )
            .AddProperty(Properties.AppOrigin, appOrigin)
            .AddProperty(Properties.TemplateType, templateType)
        );
    }

    public IAnalyticsTracker TrackOpenedTemplateBrowser(AppOrigin origin)
    {
      _Track(Events.ComposeOpenedTemplateBrowser.NameWithoutContext,
        AnalyticsProperties.Empty
          .AddProperty("From Preview Button", origin is AppOrigin.PreviewButton)
      );

      var properties = AnalyticsProperties
        .CreateWithGlobalProperties(
          1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
        );

      // The structured event depends only on whether origin differs from the enum's default value:
      // any non-default origin yields a TemplatePreview link click, the default yields a
      // TemplateBrowse button click. The older event's flag is narrower and is true only for
      // PreviewButton. Both branches share the version 1 properties built above.
      return origin != default(AppOrigin)
        ? _Track(
            UserAnalyticsEvent.CreateForDesktop(
              EventObjectName.TemplatePreview, EventObjectType.Link, EventAction.Click),
            properties
          )
        : _Track(
            UserAnalyticsEvent.CreateForDesktop(
              EventObjectName.TemplateBrowse, EventObjectType.Button, EventAction.Click),
            properties
          );
    }

    public IAnalyticsTracker TrackClosedTemplateBrowser()
    {
      _Track(Events.ComposeClosedTemplateBrowser.NameWithoutContext);

      return _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.TemplateBrowseBack, EventObjectType.Button, EventAction.Click),
        AnalyticsProperties.CreateWithGlobalProperties(
          1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
        )
      );
    }

    /// <summary>
    /// Questionnaire view and preview differ only in the older event name and the EventObjectName;
    /// both send the questionnaire name on both events at version 2.
    /// </summary>
    public IAnalyticsTracker TrackViewQuestionnaire(string questionnaireName)
    {
      _Track(Events.ComposeViewQuestionnaire.NameWithoutContext,
        AnalyticsProperties.Empty.AddProperty("Questionnaire Name", questionnaireName));

      return _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.QuestionnaireTemplateView, EventObjectType.Button, EventAction.Click),
        AnalyticsProperties.CreateWithGlobalProperties(
            2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
          )
          .AddProperty(Properties.QuestionnaireName, questionnaireName)
      );
    }

    public IAnalyticsTracker TrackPreviewQuestionnaire(string questionnaireName)
    {
      _Track(Events.ComposePreviewQuestionnaire.NameWithoutContext,
        AnalyticsProperties.Empty.AddProperty("Questionnaire Name", questionnaireName));

      return _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.QuestionnaireTemplatePreview, EventObjectType.Button, EventAction.Click),
        AnalyticsProperties.CreateWithGlobalProperties(
            2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
          )
          .AddProperty(Properties.QuestionnaireName, questionnaireName)
      );
    }

    public IAnalyticsTracker TrackUpgradeToPlus()
    {
      _Track(Events.ComposeUpgradeToPlus.NameWithoutContext);

      return _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.UpgradeToPlus, EventObjectType.Button, EventAction.Click),
        AnalyticsProperties.CreateWithGlobalProperties(
          1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
        )
      );
    }

    // Private

    private IAnalyticsTracker _TrackSelectedTemplate(EventObjectName eventObject, EventObjectType objectType,
        AppOrigin origin,
        string templateName, string templateType, bool isPresetTemplate, string templateGroup,
        ProductOrigin productOrigin, bool withMergeField
      )
    {
      // Name and group are kept only for preset templates; for any other template both become null
      // here. This must run before the "None" substitution below: with isPresetTemplate false and
      // templateGroup "Letters", the group becomes null here and then "None", while templateName
      // stays null.
      templateGroup = isPresetTemplate ? templateGroup : null;
      templateName = isPresetTemplate ? templateName : null;
      // A null, empty or whitespace group becomes "None", so templateGroup is never null when
      // attached and only templateName can be null when passed to AddPropertyIfValueNotNull.
      templateGroup = templateGroup.IsNullEmptyOrWhiteSpace() ? "None" : templateGroup;

      return _Track(
        UserAnalyticsEvent.CreateForDesktop(eventObject, objectType, EventAction.Click),
        AnalyticsProperties.CreateWithGlobalProperties(
            3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
          )
          .AddProperty(Properties.AppOrigin, origin)
          .AddPropertyIfValueNotNull(Properties.TemplateName, templateName)
          .AddPropertyIfValueNotNull(Properties.TemplateGroup, templateGroup)
          .AddProperty(Properties.TemplateType, templateType)
          .AddProperty(Properties.IsPresetTemplate, isPresetTemplate)
          .AddProperty(Properties.ProductOrigin, productOrigin)
          .AddProperty(Properties.WithMergeField, withMergeField)
      );
    }
  }
}
