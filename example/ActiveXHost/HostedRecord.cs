using ActiveXLibrary;

namespace ActiveXHost
{
    /// <summary>
    /// ActiveXRecord as the page holds it: with the host's client site.
    /// </summary>
    public class HostedRecord : ActiveXRecord, IOleObject
    {
        private readonly IOleClientSite clientSite;

        public HostedRecord(IOleClientSite clientSite)
        {
            this.clientSite = clientSite;
        }

        public IOleClientSite GetClientSite()
        {
            return clientSite;
        }
    }
}
