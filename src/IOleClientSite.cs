/*
 * COM declaration that ClientSite implements in the example host; ActiveXScreen.CallJS calls only
 * GetContainer, to reach the page document.
 */
using System.Runtime.InteropServices;

namespace ActiveXLibrary
{
    /// <summary>
    /// 控件所在的客户站点
    /// </summary>
    [ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleClientSite
    {
        void SaveObject();

        void GetMoniker(uint dwAssign, uint dwWhichMoniker, [MarshalAs(UnmanagedType.Interface)] out object ppmk);

        void GetContainer(out IOleContainer ppContainer);
    }
}
