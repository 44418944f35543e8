namespace Sockets
{
    public class ProbeResult
    {
    }
}
