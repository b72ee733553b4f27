using ActiveXLibrary;

namespace ActiveXHost
{
    /// <summary>
    /// What Windows' Control gives an ActiveX control and Mono's lacks: the host's client site,
    /// which the controls' CallJS looks up by the interface's name.
    /// </summary>
    public interface IOleObject
    {
        IOleClientSite GetClientSite();
    }
}
