/*
 * Declares the calls made on a connected patient thread: four asynchronous sends that each return
 * a bool, plus a void registration for reconnect push.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Threading.Tasks;
    using valviRel.Shared.DTO;

    public interface IPatientThreadMethodsConnected
    {
        Task<bool> OnConnectedInfo(ConnectedInfo info);

        Task<bool> ConnectedStatus(ConnectedStatus status);

        Task<bool> SendTyping(NoteTypingSend typing);

        Task<bool> SendThreadActive(ThreadActiveSend active);

        void RegisterForReconnectPush(ReconnectPushRequest reconnectPushRequest);
    }
}
