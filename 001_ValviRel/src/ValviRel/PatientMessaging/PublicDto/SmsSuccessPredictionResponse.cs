/*
 * Carries a nullable flag saying whether a message is likely to fail.
 */
namespace Valvirel.PatientMessaging.PublicDto;

public class SmsSuccessPredictionResponse
{
    public bool? IsMessageLikelyToFail { get; set; }
}
