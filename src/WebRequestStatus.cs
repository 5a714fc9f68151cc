/*
 * Outcome of a plain web request: FAIL on a network or HTTP error, else OK.
 */
public enum WebRequestStatus
{
    OK,
    FAIL
}
