/*
 * Sends one request to a local TCP service and returns its parsed reply, through four overloads
 * that differ only in the parameters they add beside APIVersion and ProductKey. Each call opens a
 * new connection to localhost on the given port, writes the request's XML, flushes and waits 200
 * ms. It then reads until the server closes the connection and parses the reply with
 * PatientAPIMessage.FromXml. An exception anywhere in that sequence is turned into an Error
 * message carrying the exception text under ErrorDescription, so callers get a message back
 * instead of an exception.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using Serilog;

namespace AlnoLor
{
    public class FrameMessaging
    {
        #region App

        /// <summary>
        /// Sends only the version and product key parameters; this is the only overload that also
        /// logs the caught exception, at Verbose level through Serilog.
        /// </summary>
        public static PatientAPIMessage Send(ApiMessageType messageType, int port, string APIVersion, string ProductKey)
        {
            try
            {
                PatientAPIMessage outMsg = new PatientAPIMessage(messageType);
                
                outMsg.Parameters.Add("APIVersion", APIVersion);
                outMsg.Parameters.Add("ProductKey", ProductKey);

                // Both socket buffers are set to 1,048,576 bytes (1 MiB).
                TcpClient client = new TcpClient("localhost", port) { SendBufferSize = 1048576, ReceiveBufferSize = 1048576 };

                using (var sr = client.GetStream())
                {
                    // Disposing a StreamWriter closes the network stream under it by default, so
                    // the reply must be read inside this block.
                    using (var writer = new StreamWriter(sr))
                    {
                        string datastring = outMsg.ToXml();
                        writer.Write(datastring);
                        writer.Flush();
                        // The pause comes before reading; ReadToEnd returns only once the server
                        // closes its side of the connection.
                        Thread.Sleep(200);

                        using (var reader = new StreamReader(sr))
                        {
                            string xml = reader.ReadToEnd();
                            {
                                // The whole reply text is parsed as a single message.
                                PatientAPIMessage appMsg = PatientAPIMessage.FromXml(xml);
                                return (appMsg);
                            }
                        }
                    }
                }
            } catch(Exception ex)
            {
                Log.Verbose(ex, "Inside AltatecCode: Error in frame message");
                PatientAPIMessage outMsg = new PatientAPIMessage(ApiMessageType.Error);
                outMsg.Parameters.Add("ErrorDescription", ex.Message);
                return outMsg; ;
            }
        }
        #endregion

        #region String Payload 

        /// <summary>
        /// Adds the payload under RequestXml, ahead of the version and key.
        /// </summary>
        public static PatientAPIMessage Send(ApiMessageType messageType, int port, string payload, string APIVersion, string ProductKey)
        {
            try
            {
                PatientAPIMessage outMsg = new PatientAPIMessage(messageType);
                outMsg.Parameters.Add("RequestXml", payload);
                outMsg.Parameters.Add("APIVersion", APIVersion);
                outMsg.Parameters.Add("ProductKey", ProductKey);

                TcpClient client = new TcpClient("localhost", port) { SendBufferSize = 1048576, ReceiveBufferSize = 1048576 };

                using (var sr = client.GetStream())
                {
                    using (var writer = new StreamWriter(sr))
                    {
                        writer.Write(outMsg.ToXml());
                        writer.Flush();
                        Thread.Sleep(200);

                        using (var reader = new StreamReader(sr))
                        {
                            string xml = reader.ReadToEnd();
                            PatientAPIMessage appMsg = PatientAPIMessage.FromXml(xml);
                            return (appMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the first overload, this one does not log the failure; only the error
                // text reaches the caller.
                PatientAPIMessage outMsg = new PatientAPIMessage(ApiMessageType.Error);

                outMsg.Parameters.Add("ErrorDescription", ex.Message);
                return outMsg; ;
            }
        }
        #endregion

        #region Patient

        /// <summary>
        /// Sends the patient number as its decimal string under PatientNumber.
        /// </summary>
        public static PatientAPIMessage Send(ApiMessageType messageType, int port, int PatientNumber, string APIVersion, string ProductKey)
        {
            try
            {
                PatientAPIMessage outMsg = new PatientAPIMessage(messageType);
                outMsg.Parameters.Add("PatientNumber", PatientNumber.ToString());
                outMsg.Parameters.Add("APIVersion", APIVersion);
                outMsg.Parameters.Add("ProductKey", ProductKey);

                TcpClient client = new TcpClient("localhost", port) { SendBufferSize = 1048576, ReceiveBufferSize = 1048576 };

                using (var sr = client.GetStream())
                {
                    using (var writer = new StreamWriter(sr))
                    {
                        writer.Write(outMsg.ToXml());
                        writer.Flush();
                        Thread.Sleep(200);

                        using (var reader = new StreamReader(sr))
                        {
                            string xml = reader.ReadToEnd();
                            PatientAPIMessage appMsg = PatientAPIMessage.FromXml(xml);
                            return (appMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PatientAPIMessage outMsg = new PatientAPIMessage(ApiMessageType.Error);

                outMsg.Parameters.Add("ErrorDescription", ex.Message);
                return outMsg; ;
            }
        }
        #endregion

        #region Patient + User Display Name
        /// <summary>
        /// Same as the patient overload, with UserDisplayName added after PatientNumber.
        /// </summary>
        public static PatientAPIMessage Send(ApiMessageType messageType, int port, int PatientNumber, string UserDisplayName, string APIVersion, string ProductKey)
        {
            try
            {
                PatientAPIMessage outMsg = new PatientAPIMessage(messageType);
                outMsg.Parameters.Add("PatientNumber", PatientNumber.ToString());
                outMsg.Parameters.Add("UserDisplayName", UserDisplayName);
                outMsg.Parameters.Add("APIVersion", APIVersion);
                outMsg.Parameters.Add("ProductKey", ProductKey);

                TcpClient client = new TcpClient("localhost", port) { SendBufferSize = 1048576, ReceiveBufferSize = 1048576 };

                using (var sr = client.GetStream())
                {
                    using (var writer = new StreamWriter(sr))
                    {
                        string datastring = outMsg.ToXml();
                        writer.Write(datastring);
                        writer.Flush();
                        Thread.Sleep(200);

                        using (var reader = new StreamReader(sr))
                        {
                            string xml = reader.ReadToEnd();
                            PatientAPIMessage appMsg = PatientAPIMessage.FromXml(xml);
                            return (appMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PatientAPIMessage outMsg = new PatientAPIMessage(ApiMessageType.Error);

                outMsg.Parameters.Add("ErrorDescription", ex.Message);
                return outMsg; ;
            }
        }
        #endregion Patient + User Display Name
    }
}
