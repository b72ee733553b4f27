using ActiveXLibrary;

namespace ActiveXHost
{
    /// <summary>
    /// ActiveXScreen as the page holds it: with the host's client site.
    /// </summary>
    public class HostedScreen : ActiveXScreen, IOleObject
    {
        private readonly IOleClientSite clientSite;

        public HostedScreen(IOleClientSite clientSite)
        {
            this.clientSite = clientSite;
        }

        public IOleClientSite GetClientSite()
        {
            return clientSite;
        }
    }
}
