using System;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace AlnoLor
{
	/// <summary>
	/// Event Args to be returned when a message is recieved.
	/// </summary>
	public sealed class MessageReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// This is set only in the constructor, so every handler sees the same text.
		/// </summary>
		readonly string message;
		
		/// <summary>
		/// The message that has been recieved.
		/// </summary>
		public string Message
		{
			get {return message;}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">The message the event handler should get back.</param>
		public MessageReceivedEventArgs(string message)
		{
			this.message = message;
		}
	}
}
