using ActiveXLibrary;

namespace ActiveXHost
{
    /// <summary>
    /// ActiveXUpload as the page holds it: with the host's client site.
    /// </summary>
    public class HostedUpload : ActiveXUpload, IOleObject
    {
        private readonly IOleClientSite clientSite;

        public HostedUpload(IOleClientSite clientSite)
        {
            this.clientSite = clientSite;
        }

        public IOleClientSite GetClientSite()
        {
            return clientSite;
        }
    }
}
