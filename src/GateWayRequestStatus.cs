/*
 * Outcome of a gateway call: None while it is pending, then the envelope's result ("OK", "FAIL",
 * "FAIL-RETRY"), or UNKNOWN when the transport failed or the result is not one of those.
 */
public enum GateWayRequestStatus
{
    None = 0,
    OK,
    FAIL,
    FAIL_RETRY,
    UNKNOWN
}
