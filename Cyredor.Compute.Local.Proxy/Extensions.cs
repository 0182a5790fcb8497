/*
 * Extracts the low 16 bits of an HRESULT, which hold a Win32 error code.
 */
using Windows.Win32.Foundation;
namespace Cyredor.Compute.Local.Proxy
{
    internal static class Extensions
    {
        internal static uint FacilityStatus(this HRESULT hr)
        {
            return (uint)(hr.Value & 0xFFFF);
        }
    }
}
