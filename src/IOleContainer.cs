using System.Runtime.InteropServices;

namespace ActiveXLibrary
{
    /// <summary>
    /// 控件所在的容器（页面文档）
    /// </summary>
    [ComImport, Guid("0000011B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleContainer
    {
    }
}
