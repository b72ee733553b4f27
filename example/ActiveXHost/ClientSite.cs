/*
 * Client site the example host gives each control: GetContainer returns the PageDocument it was
 * built with, which ActiveXScreen.CallJS casts to a document to run script; SaveObject does
 * nothing and GetMoniker gives null.
 */
using ActiveXLibrary;

namespace ActiveXHost
{
    /// <summary>
    /// The controls' client site: its container is the page's document.
    /// </summary>
    public class ClientSite : IOleClientSite
    {
        private readonly PageDocument document;

        public ClientSite(PageDocument document)
        {
            this.document = document;
        }

        public void SaveObject()
        {
        }

        public void GetMoniker(uint dwAssign, uint dwWhichMoniker, out object ppmk)
        {
            ppmk = null;
        }

        public void GetContainer(out IOleContainer ppContainer)
        {
            ppContainer = document;
        }
    }
}
