/*
 * Constructs TemplateSelectionViewModel with design-time collaborators: the immediate
 * DesignTimeScheduler, a new DesignTimeEmailService, a null third argument, an observable from
 * LatestValueObservable over Unit.Instance, and an empty action. The base class can call only the
 * service and institution lookups on that email service; any other call throws.
 */
using valviRel.UI.ExternalEmail;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class TemplateSelectionMockViewModel : TemplateSelectionViewModel
    {
        public TemplateSelectionMockViewModel() : base(DesignTimeScheduler.Instance,
                                                    new DesignTimeEmailService(),
                                                    null,
                                                    LatestValueObservable.Create(Unit.Instance).GetObservable(true),
                                                    Actions.Empty)
        { }
    }
}
