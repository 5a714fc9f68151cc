/// <summary>
/// Factory that returns a new GatewayWebRequest on each call.
/// </summary>
public static class GatewayRequestGenerator
{
    public static IGateWayRequest GenerateRequest()
    {
        return new GatewayWebRequest();
    }
}
