/*
 * Response codes in three numeric bands: 5001–5004, 6001–6002 and 7000–7003. InkbotResponse stores
 * them as a plain int, so casts are needed both ways.
 */
namespace Smart.ConnectorForLync.Shared
{
    public enum InkbotResponseCode
    {
        InkConferenceCreatedSuccessfully = 5001,
        LicenseNotAvailable = 5002,
        InkConferenceFoundForHost = 5003,
        HostURIUpdatedForNewHost = 5004,
        InkConferenceFound = 6001,
        RequestedInkConferenceNotFound = 6002,
        UnknownError = 7000,
        InvalidClientType = 7001,
        RequestXMLFailedValidation = 7002,
        ResponseXMLFailedValidation = 7003,
    }
}
