using ZaldaTia.Session;

namespace Responder.Main;

public class ResponderSession : DralavanSessionData
{
    public override string ApiUrl { get { return this.Service?.Url; } }
}
