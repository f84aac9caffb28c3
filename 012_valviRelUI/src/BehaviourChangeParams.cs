/*
 * Immutable bundle of four values passed together: an observable stream of BehaviourChangeState,
 * an async callback that opens compose, a function that supplies a MessageTemplate, and an
 * optional OrgId. The constructor stores each value as given without checking it, and nothing can
 * change them afterwards.
 */
using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI
{
    public class BehaviourChangeParams
    {
        public BehaviourChangeParams(IObservable<BehaviourChangeState> obsBehaviourChangeState, Func<Task> openComposeAction, Func<MessageTemplate> getTemplate, int? orgId)
        {
            ObsBehaviourChangeState = obsBehaviourChangeState;
            OpenComposeAction = openComposeAction;
            GetTemplate = getTemplate;
            OrgId = orgId;
        }
        
        public IObservable<BehaviourChangeState> ObsBehaviourChangeState { get; }
        public Func<Task> OpenComposeAction { get; }
        public Func<MessageTemplate> GetTemplate { get; }
        public int? OrgId { get; }
    }
}
