/*
 * Declares read access to three template collections from the Domain namespace: custom, pathway
 * and Florey templates. Each comes both as an observable stream and as a synchronous getter. The
 * pathway pair returns MultiMessageTemplate items.
 */
using System;
using System.Collections.Immutable;
using valviRel.Domain;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IMessageTemplateService
    {
        IObservable<ImmutableArray<CustomMessageTemplate>> GetObservableCustomMessageTemplates();
        ImmutableArray<CustomMessageTemplate> GetCustomMessageTemplates();
        IObservable<ImmutableArray<MultiMessageTemplate>> GetObservablePathwayTemplates();
        ImmutableArray<MultiMessageTemplate> GetPathwayTemplates();
        IObservable<ImmutableArray<FloreyMessageTemplate>> GetObservableFloreyMessageTemplates();
        ImmutableArray<FloreyMessageTemplate> GetFloreyMessageTemplates();
    }
}
