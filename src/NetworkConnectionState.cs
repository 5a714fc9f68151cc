/*
 * What the backend handshake says of the service.
 */
public enum NetworkConnectionState
{
    unreachable = 0,
    healthy,
    banned,
    downForMaintenance,
    updateRequired
}
