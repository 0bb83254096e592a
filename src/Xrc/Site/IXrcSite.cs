/*
 * Declares the four connection statuses a site can report and the delegate that passes a site
 * together with its new status.
 */
using TalleNia.XriCall;
using TalleNia.Xrc.Networking.Messages;
using TalleNia.Xrc.TrustedConnection.Messages;

namespace TalleNia.Xrc.Site
{
    public enum SiteConnectionStatus
    {
        Idle,
        Connected,
        Disconnected,
        Error
    }

    public delegate void SiteConnectionEventHandler(XrcSite site, SiteConnectionStatus status);

}
