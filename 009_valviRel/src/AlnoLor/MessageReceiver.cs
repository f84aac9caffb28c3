/*
 * Listens for UDP datagrams on a port and raises MessageReceived with the text carried inside an
 * ALTATECMsg XML envelope. Start binds the socket and arms one asynchronous receive. Each
 * completion processes the bytes and then re-arms the receive, so one DataPacket buffer is reused
 * throughout. ProcessMessage filters by envelope prefix and sender info, then drops repeats seen
 * within two seconds. A timer shares the repeat dictionary with ProcessMessage under the door lock
 * and prunes old entries.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Reflection;

namespace AlnoLor
{
	/// <summary>
	/// Listen for and process messages.
	/// </summary>
	public sealed class MessageReceiver
	{
		/// <summary>
		/// Handle new message events.
		/// </summary>
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;
		
		/// <summary>
		/// Construct the receiver.
		/// </summary>
		/// <param name="port">The port to receive on.</param> 
		/// <param name="applicationServerAddress">Ideally the caller CDB, can be blank.</param>
		public MessageReceiver(int port, string applicationServerAddress)
			: this(port, applicationServerAddress, SynchronizationContext.Current)
		{
		}
		
		string applicationServerAddress;
		bool stopped;
		int port;
		System.Threading.Timer t;
		SynchronizationContext uiContext;
		bool ignoreAppServerChecks;
		
		/// <summary>
		/// Ignore the CDB or other app server address.
		/// </summary>
		public bool IgnoreAppServerChecks
		{
			get { return ignoreAppServerChecks; }
			set { ignoreAppServerChecks = value; }
		}
		
		public int Port
		{
			get {return port;}
			set {port = value;}
		}
		
		/// <summary>
		/// The pruning timer starts here, first firing after 10 seconds and then every 10 seconds,
		/// whether or not Start is ever called.
		/// </summary>
		public MessageReceiver(int port, string applicationServerAddress, SynchronizationContext context) {
			this.applicationServerAddress = applicationServerAddress;
			this.port = port;
			t = new System.Threading.Timer(new TimerCallback(TimerTick), null, 10000, 10000);
			uiContext = context;
		}
		
		object door = Guid.NewGuid();
		Dictionary<string, DateTime> messagesReceived = new Dictionary<string, DateTime>();
		/// <summary>
		/// Removes keys recorded more than 5 seconds ago. Keys are collected first and removed
		/// afterwards because the dictionary cannot change while it is being enumerated.
		/// </summary>
		void TimerTick(Object state) {
		    lock (door) {
				if (messagesReceived.Count > 0) {
					var en = messagesReceived.GetEnumerator();
					List<string> toRemove = new List<string>();
					while (en.MoveNext()) {
						if ((DateTime.Now - en.Current.Value).TotalSeconds > 5) {
							toRemove.Add(en.Current.Key);
						}
					}
					
					foreach (string remove in toRemove) {
						messagesReceived.Remove(remove);
					}
				}
		    }
		}
		
		/// <summary>
		/// Start listening for messages.
		/// </summary>
		public void Start() {
			Socket m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			m_socket.Bind(new IPEndPoint(IPAddress.Any, port));
			
			stopped = false;

			// Create DataPacket instance and start receiving packets
			DataPacket dataPacket = new DataPacket(m_socket);
			m_socket.BeginReceive( dataPacket.buffer, 0, dataPacket.buffer.Length, SocketFlags.None, new AsyncCallback(SocketReceive), dataPacket);
			
		}
		
		/// <summary>
		/// Stop listening for messages.
		/// </summary>
		public void Stop()
		{
			stopped = true;
		}

		/// <summary>
		/// Once Stop has set the flag, the next completion neither ends nor re-arms the receive, so
		/// the loop ends at the next datagram.
		/// </summary>
		private void SocketReceive(IAsyncResult ar) {
			if (!stopped) {
				DataPacket dataPacket = (DataPacket) ar.AsyncState;
				int ct = dataPacket.socket.EndReceive(ar);
				ProcessMessage(dataPacket.buffer, ct);
				dataPacket.socket.BeginReceive( dataPacket.buffer, 0, dataPacket.buffer.Length, SocketFlags.None, new AsyncCallback(SocketReceive), dataPacket);
			}
		}
		
		string GetSenderInfo() {
			return "cdb:" + applicationServerAddress;
		}
		
		void ProcessMessage(byte[] data, int bytesRead) {
			if (MessageReceived != null) {
				string s = Encoding.UTF8.GetString(data, 0, bytesRead);
				// Datagrams without this exact UTF-8 prefix are ignored without parsing.
				if (s.StartsWith("<ALTATECMsg Info=\"")) {
					XmlDocument doc = new XmlDocument();
					try {
							doc.LoadXml(s);
					// Info must equal "cdb:" plus the configured address, for example "cdb:" when
					// the address is blank.
					if (!ignoreAppServerChecks) {
						if (doc["ALTATECMsg"].Attributes["Info"].Value != GetSenderInfo())
							return;
					}
					s = doc["ALTATECMsg"]["Msg"].InnerText;
					} catch (XmlException) {
						return;
					} catch (NullReferenceException) {
						return;
					}

					lock (door) {
					    // The timestamp is not refreshed on a later accept. Example: text first
					    // seen at 0 s is dropped at 1 s, raised again at 3 s, and removed by a
					    // tick after 5 s.
					    if (messagesReceived.ContainsKey(s)) {
					        if ((DateTime.Now - messagesReceived[s]).TotalSeconds < 2)
								return;
						} else {
							messagesReceived.Add(s, DateTime.Now);
						}
					}

					MessageReceivedEventArgs args = new MessageReceivedEventArgs(s);
					// Send blocks this receive callback until the handlers finish, so the next
					// receive is armed only afterwards.
					if (uiContext != null) {
						try {
							uiContext.Send(a => {
							              		MessageReceived(this, args);
							              }, null);
						}  catch (NullReferenceException) {

						}
					}
					else
						MessageReceived(this, args);
				}
			}
		}
		
		/// <summary>
		/// Feeds locally sent bytes through the same filtering and repeat check.
		/// </summary>
		internal void SendFromSelf(byte[] messageAsSent, int bytesRead) {
			ProcessMessage(messageAsSent, bytesRead);
		}

		public class DataPacket {
			public Socket socket;
			public byte[] buffer;
			
			public DataPacket(Socket s) {
				socket = s;
				// Each receive reads at most 5000 bytes.
				buffer = new byte[5000];
			}
		}
	}
}
