/*
 * Network error read from a failed call's HTTP status code.
 */
public enum CTVNetworkError
{
    none = 0,
    banned,
    backoffError,
    invalidSignatureError,
    requestTooLarge,
    unknownError
}
