/*
 * Runs a background loop that serves one named pipe. Each pass creates a single-instance
 * asynchronous server, waits for a client, reads its text line by line and pushes each line to
 * subscribers of GetObservableMessages. When a client closes its end, the server is disconnected
 * and reused for the next client. Cancellation or disposal drops the server reference. Any other
 * error is logged and the server is disposed, so a new one is created on the next pass.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.InterChain
{
    public class PipeListener
    {
        private NamedPipeServerStream? _server;
        private readonly DisposeSafeSubject<string> _messagesReceived = DisposeSafe.CreateSubject<string>();
        
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public PipeListener(string pipeName)
        {
            var token = _cancellationTokenSource.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // Reuses the server left from the last client. When creation yields null, the
                    // loop simply tries again.
                    _server = _server ?? PerformSafe.PerformNoLog(() => new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous));
                    if (_server != null)
                    {
                        try
                        {
                            await _server.WaitForConnectionAsync(token);
                            var reader = new StreamReader(_server);
                            var clientConnected = true;
                            while (clientConnected && !token.IsCancellationRequested)
                            {
                                // ReadLine is synchronous and takes no token, so cancellation is
                                // only noticed after a line or the end of the stream arrives.
                                var message = reader.ReadLine();
                                if (message == null)
                                {
                                    clientConnected = false;
                                }

                                // Null, marking the end of the client's stream, is also passed on
                                // to subscribers before the inner loop exits.
                                _messagesReceived.SafeOnNext(message);
                            }

                            PerformSafe.ActionNoLog(() => _server.Disconnect());
                        }
                        catch (OperationCanceledException ex)
                        {
                            Log.Verbose(ex, $"Expected server {pipeName} exception");
                            _server = null;
                        }
                        catch (ObjectDisposedException ex)
                        {
                            Log.Verbose(ex, $"Expected server {pipeName} exception");
                            _server = null;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, $"Server {pipeName} exception");
                            // Only one server instance is allowed, so the old one is disposed to
                            // let a new server claim the same pipe name.
                            PerformSafe.ActionNoLog(() => _server?.Dispose());
                            _server = null;
                        }
                    }
                }
            }, token);
        }

        public IObservable<string> GetObservableMessages()
        {
            return _messagesReceived.SafeObservable();
        }

        public void Dispose()
        {
            // Cancels first so the loop stops. Disposing the server then ends any pending wait
            // with an exception that the loop catches.
            _cancellationTokenSource.CancelAndDispose();
            _server?.Dispose();
            _messagesReceived.Dispose();
        }
    }
}
