using System;

namespace XlamLicenseClient
{
    /// <summary>
    /// IUnknown-only interface: callers bind through vtable slots, so member order must not change.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("811CAB66-F715-44D5-9A3E-71B9E06699D5")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServer
    {
        bool Validate();
        void LaunchActivator();
        string Test();
        string GetLicenseType();
        string GetCustomerName();
        string GetCustomerEmail();
    }
}
