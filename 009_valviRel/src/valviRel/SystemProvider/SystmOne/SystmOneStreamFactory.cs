/*
 * Opens a TCP connection to the local machine on port 40700 and returns its network stream.
 */
using System.IO;
using System.Net.Sockets;

namespace valviRel.SystemProvider.SystmOne
{
    public class SystmOneStreamFactory : ISystmOneStreamFactory
    {
        public Stream Create()
        {
            var client = new TcpClient("127.0.0.1", 40700);
            return client.GetStream();
        }
    }
}
