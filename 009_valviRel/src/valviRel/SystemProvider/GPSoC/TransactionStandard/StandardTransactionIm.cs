/*
 * Runs the TransactionIM handshake and patient-swap requests over a message handler, and exposes
 * its notifications as observables. Initialisation resets the handler, requests an RSA public key
 * and creates a fresh Triple DES key. It sends that key RSA-encrypted with a subscription request
 * whose body is encrypted under the same key. The reply is decrypted into ResponseData holding the
 * logon name, display name, subscriber id and key. SwapPatient reuses that key and subscriber id,
 * so initialisation must succeed first, and each swap is audited with its timing and outcome.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using static valviRel.GpClinicalSystem.PublicDto.ClientAuditData;
using valviRel.SystemProvider.ALTATEC.GPSoC;
using valviRel.SystemProvider.GPSoC.Helpers;
using valviRel.SystemProvider.GPSoC.Models;
using Valvirel.Library.Extensions;
using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Broadcast;
using Altatec.TransactionIM.Client.Common.Requests;
using Altatec.TransactionIM.Client.Common.Responses;
using Serilog;
using static Valvirel.Library.Extensions.StringExtensions;

namespace valviRel.SystemProvider.GPSoC.TransactionStandard
{
    public class StandardTransactionIm : IStandardTransactionIm
    {
        private readonly IPipeMessageHandler _pipeMessageHandler;
        private readonly ISymmetricCipher _symmetricCipher;
        private readonly IAltatecGPSoCCredentialsProvider _credentialsProvider;
        private readonly IAltatecGPSoCLogger _logger;
        private readonly IGPSoCAuditor _auditor;

        public StandardTransactionIm(IPipeMessageHandler pipeMessageHandler,
            ISymmetricCipher symmetricCipher,
            IAltatecGPSoCCredentialsProvider credentialsProvider, 
            IAltatecGPSoCLogger logger,
            IGPSoCAuditor auditor)
        {
            _pipeMessageHandler = pipeMessageHandler;
            _symmetricCipher = symmetricCipher;
            _credentialsProvider = credentialsProvider;
            _logger = logger;
            _auditor = auditor;
        }

        /// <summary>
        /// Only the broadcast type is inspected and the payload is not decrypted here; each
        /// matching notification becomes a Unit.
        /// </summary>
        public IObservable<Unit> GetObservablePatientChanges() => 
            _pipeMessageHandler.NotificationReceived
                .Where(x => x.BroadcastType == BroadcastType.PatientChanged)
                .ToObsUnit();

        public IObservable<Unit> GetObservableAltatecClosed() => 
            _pipeMessageHandler.NotificationReceived
                .Where(x => x.BroadcastType == BroadcastType.SubscriberRemoved)
                .ToObsUnit();

        /// <summary>
        /// Wraps the handshake only to log the outcome type and fail message verbosely.
        /// </summary>
        public async Task<(ResponseDataType type, string failMsg, ResponseData data)> InitialiseAndGetUsername()
        {
            var result = await _InitialiseAndGetUsername();
            Log.Verbose("GPSoC: Initialise TransactionIm: {type} {failMsg}", result.type, result.failMsg); //NOT PII
            return result;
        }

        /// <summary>
        /// A rejected swap returns false rather than throwing. data must carry a subscriber
        /// identifier, which _SubscribeResponseReceived leaves null when the response has a
        /// non-zero event code.
        /// </summary>
        public async Task<bool> SwapPatient(string nationalCode, ResponseData data, string nhsNumber)
        {
            var requestBodyValue = new SwapPatientRequest
            {
                UserLogOnDetails = new UserLogOnDetails { UserLogOnName = data.UserLogOnName, SmartcardToken = string.Empty },
                PatientIdentifier = new PatientIdentifier
                {
                    PatientIdentificationType = PatientIdentificationType.NhsNumber,
                    PatientIdentifierToken = nhsNumber
                }
            };
            // The body is encrypted with the session key held in ResponseData, which is the same
            // key sent during subscription.
            var encryptedData = _symmetricCipher.EncryptUsingTripleDes(requestBodyValue, data.SymmetricKey.ToArray());

            var request = new TransactionIMProcessRequest(MessageType.SwapPatient)
            {
                EncryptedData = encryptedData,
                SubscriberIdentifier = data.SubscriberIdentifier.Value
            };

            // The timer starts just before the send, so the audited duration covers the request
            // round trip.
            var sw = Stopwatch.StartNew();
            var result = await _pipeMessageHandler.SendSwapPatientRequest(request);
            // The NHS number reaches the auditor as a name-value pair rather than as a plain
            // argument.
            var obfuscatedData = new[] { new NameValuePair { Name = "NHSNumber", Value = nhsNumber } }.ToImmutableArray();
            // A fail message is fetched only for failed results; successful ones are audited with
            // a null message.
            var failMsg = result.Success ? null : result.GetFailMessage();
            _auditor.SendGpSocAuditEvent(
                "AltatecWeb",
                nationalCode,
                data.UserLogOnName,
                "SwapPatient",
                obfuscatedData,
                result.Success,
                failMsg,
                sw.Elapsed
            );
            return result.Success;
        }

        private async Task<(ResponseDataType type, string failMsg, ResponseData data)> _InitialiseAndGetUsername()
        {
           // The handler is reset on every call, before the key request, so each initialisation
           // starts a new exchange.
           _pipeMessageHandler.Reset();
           var publicKeyResult = await _InitialisePublicKey();
           // On key failure the type and message pass through with null data; past this point
           // publicKeyToken has a value.
           if (publicKeyResult.type != ResponseDataType.Success) return (publicKeyResult.type, publicKeyResult.failMsg, null);

           return await _GetResponseDataFromToken(publicKeyResult.publicKeyToken.Value);
        }
        
        private async Task<(ResponseDataType type, string failMsg, RSAParameters? publicKeyToken)> _InitialisePublicKey()
        {
            var result = await _pipeMessageHandler.SendKeyRequest(new TransactionIMKeyRequest());
            var publicKeyToken = result.Response?.PublicKey;
            // A successful reply that carries no public key is still reported as FailedPublicKey.
            if (!result.Success || publicKeyToken == null) return (ResponseDataType.FailedPublicKey, result.GetFailMessage(), null);

            return (ResponseDataType.Success, null, publicKeyToken);
        }

        private async Task<(ResponseDataType type, string failMsg, ResponseData data)> _GetResponseDataFromToken(RSAParameters publicKeyToken) {
            // A new random key is made for each handshake, and the provider is used only for it.
            // Its default 24-byte length matches the size SymmetricCipher requires.
            var symmetricKey = new TripleDESCryptoServiceProvider().Key;
            var encryptedSymmetricKey = _EncryptUsingRsa(symmetricKey, publicKeyToken);

            var certificateName = _credentialsProvider.GetCertificateName();
            // A null or empty certificate name stops the handshake before anything is sent.
            if (certificateName.IsNullOrEmpty()) return (ResponseDataType.FailedMissingCertificate, null, null);

            // The subscription sends an empty logon name and smartcard token; the user's logon
            // name is read from the encrypted reply.
            var subscriberRequestBodyValue = new SubscriptionRequest
            {
                ApplicationIdentifier = certificateName,
                UserLogOnDetails = new UserLogOnDetails { UserLogOnName = string.Empty, SmartcardToken = string.Empty }
            };
            var encryptedData = _symmetricCipher.EncryptUsingTripleDes(subscriberRequestBodyValue, symmetricKey);

            var request = new TransactionIMSubscriptionRequest
            {
                EncryptedData = encryptedData,
                EncryptedSymmetricKey = encryptedSymmetricKey
            };
            var subscribeResult = await _pipeMessageHandler.SendSubscriptionRequest(request);
            // A failed send returns FailedUserLogonRequest, while a reply that cannot be read into
            // ResponseData returns FailedUserLogonReceive.
            if (!subscribeResult.Success) return (ResponseDataType.FailedUserLogonRequest, subscribeResult.GetFailMessage(), null);

            var data = _SubscribeResponseReceived(subscribeResult.Response, symmetricKey);
            if (data == null) return (ResponseDataType.FailedUserLogonReceive, null, null);

            return (ResponseDataType.Success, null, data);
        }

        private static byte[] _EncryptUsingRsa(byte[] data, RSAParameters rsaParams)
        {
            using (var provider = new RSACryptoServiceProvider())
            {
                provider.ImportParameters(rsaParams);

                // Passing false selects PKCS#1 v1.5 padding rather than OAEP, so the receiving
                // side must decrypt with the same padding.
                var encodedData = provider.Encrypt(data, false);

                return encodedData;
            }
        }

        /// <summary>
        /// Returns null instead of throwing and logs once. The inner catch logs the response XML
        /// when decryption or deserialisation fails; the outer catch covers anything else, such as
        /// a null response.
        /// </summary>
        private ResponseData _SubscribeResponseReceived(TransactionIMResponse response, byte[] symmetricKey)
        {
            try
            {
                var encryptedData = response.EncryptedData;
                if (encryptedData == null)
                {
                    _logger.LogOnce("StandardTransactionIm subscriber encrypted data null");
                    return null;
                }

                try
                {
                    var details = _symmetricCipher.DecryptUsingTripleDes<SubscriptionDetails>(encryptedData, symmetricKey);

                    var userDetails = details.UserDetails;
                    var userLogOnName = userDetails.UserLogOnDetails.UserLogOnName;
                    // The subscriber id is kept only when EventCode is zero. For example,
                    // EventCode 5 gives a null id.
                    var subscriberNullableGuid = response.EventCode != default(int) ? default(Guid?) : response.SubscriberIdentifier.AsNullable();
                    // The key is copied into an immutable list for ResponseData, and SwapPatient
                    // turns it back into an array for each request.
                    return new ResponseData(userLogOnName, userDetails.DisplayName, subscriberNullableGuid, symmetricKey.ToImmutableList());
                }
                catch (Exception exception)
                {
                    _logger.LogOnce(
                        exception,
                        $"TransactionIM response:\n{response.ToXml()}\n" +
                        "Encrypted details:\n" +
                        "<Failed>");
                    return null;
                }
            }
            catch (Exception e)
            {
                _logger.LogOnce(e, "Error occurred after getting response");
                return null;
            }
        }

        private async Task _Unsubscribe(ResponseData data, byte[] symmetricKey)
        {
            var requestBodyValue = new UnsubscribeRequest
            {
                UserLogOnDetails = new UserLogOnDetails { UserLogOnName = data.UserLogOnName, SmartcardToken = string.Empty }
            };
            var encryptedData = _symmetricCipher.EncryptUsingTripleDes(requestBodyValue, symmetricKey);

            var request = new TransactionIMProcessRequest(MessageType.Unsubscribe)
            {
                EncryptedData = encryptedData,
                SubscriberIdentifier = data.SubscriberIdentifier.Value
            };

            await _pipeMessageHandler.SendUnsubscribeRequest(request);
        }

        private IObservable<NotificationInfo> _GetNotifications(byte[] symmetricKey)
        {
            return _pipeMessageHandler.NotificationReceived
                .Where(x => x != null)
                .Select(notification =>
            {
                var encryptedData = notification.EncryptedNotification;
                return  _symmetricCipher.DecryptUsingTripleDes<BroadcastArgs>(encryptedData, symmetricKey)
                    .CreateNotificationInfo();
            });
        }
    }
}
