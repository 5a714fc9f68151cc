using UnityEngine.Events;

/*
 * A call to the backend gateway; GatewayWebRequest is the one that sends it.
 */
public interface IGateWayRequest
{
    string Description { get; }

    void SendRequest<T, U>(WebRequest.RequestParams parameters, UnityAction<GateWayRequestStatus, T, U> onComplete)
        where U : Error, new();

    void CancelRequest();
}
