/*
 * COM declaration of the safety interface; PreserveSig keeps each method's HRESULT as its int
 * result on COM calls instead of turning failures into exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace ActiveXLibrary
{
    /// <summary>
    /// 控件的脚本安全接口，由IE查询
    /// </summary>
    [ComImport, Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        [PreserveSig]
        int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions);
    }
}
