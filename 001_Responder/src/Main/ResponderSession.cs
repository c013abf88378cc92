/*
 * Session whose API address is its service's Url, or null when there is no service.
 */
using ZaldaTia.Session;

namespace Responder.Main;

public class ResponderSession : PatientSession
{
    public override string ApiUrl { get { return this.Service?.Url; } }
}
