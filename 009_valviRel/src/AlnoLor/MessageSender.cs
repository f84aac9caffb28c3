using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace AlnoLor
{
	/// <summary>
	/// Called to send messages to other app servers and ALTATEC. 
	/// </summary>
	public class MessageSender
	{
		string CDB;
		int port;
		IPEndPoint endPoint;
		MessageReceiver receiver;
		
		/// <summary>
		/// Construct the sender.
		/// </summary>
		/// <param name="port">The port to send on.</param>
		/// <param name="CDB">Sending app server CDB, can be blank.</param>
		/// <param name="receiver">A receiver that must also be started.</param>
		public MessageSender(int port, string CDB, MessageReceiver receiver) {
			this.receiver = receiver;
			this.CDB = CDB;
			this.port = port;
			endPoint = new IPEndPoint(IPAddress.Broadcast, port);
		}
		
		/// <summary>
		/// Constructs the sender.
		/// </summary>
		/// <param name="port">Port to send on.</param>
		/// <param name="applicationServerAddress">Sending app server CDB, can be blank.</param>
		public MessageSender(int port, string applicationServerAddress)
			: this(port, applicationServerAddress, null)
		{
		}
		
		string GetSenderInfo() {
			// A null CDB gives an Info value of just "cdb:".
			return CDB == null ? "" : CDB;
		}
		
		/// <summary>
		/// Send a message.
		/// </summary>
		/// <param name="msg">Message as a string.</param>
		public bool SendMessage(string msg) {
			
			if ( msg == null )
				throw new ArgumentException("Message cannot be null", "msg");
			
			if ( port == 0 )
				throw new Exception("Port number cannot be 0");
			
			Socket s = null;
			try {
				// The message goes inside CDATA, so msg must not contain "]]>" or the receiver's
				// LoadXml fails.
				msg = @"<ALTATECMsg Info=""cdb:" + GetSenderInfo() + @""" Compressed=""0""><Msg><![CDATA[" + msg + @"]]></Msg></ALTATECMsg>";
				byte[] sendbuf = Encoding.UTF8.GetBytes(msg);

				if (receiver == null) {
					// A receiver created here is never started and has no subscribers, so local
					// delivery raises nothing.
					receiver = new MessageReceiver(port, CDB);
				}
				// Local delivery happens first and is recorded for de-duplication. The same
				// receiver then drops its own broadcast echo if it arrives within 2 s.
				receiver.SendFromSelf(sendbuf, sendbuf.Length);
				
				try {
					s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
					s.DontFragment = false;
					s.Connect(IPAddress.Broadcast, port);
					s.Send(sendbuf, sendbuf.Length, SocketFlags.None);
				} catch(SocketException) {	
					// False means only that the broadcast failed. Local delivery has already
					// happened.
					return false;
				}
				return true;
			} finally
			{
				if ( s != null )
				{
					s.Close();
					s = null;
				}
			}
		}
	}
}
