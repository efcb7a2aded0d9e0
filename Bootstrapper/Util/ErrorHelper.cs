using System.ComponentModel;

namespace Bootstrapper.Util
{
    static class ErrorHelper
    {
        // HRESULT_FROM_WIN32(ERROR_CANCELLED)
        public const int UserCancelled = unchecked((int)0x800704C7);
        // HRESULT_FROM_WIN32(ERROR_INTERNET_NAME_NOT_RESOLVED)
        public const int DnsNameNotResolved = unchecked((int)0x80072EE7);

        public static bool HResultIsFailure(int hResult) => hResult < 0;

        /// <summary>
        /// An HRESULT made from a Win32 error gives that error back; any other is returned as it is.
        /// </summary>
        public static int HResultToWin32(int hResult) => (hResult & 0xFFFF0000) == 0x80070000 ? hResult & 0xFFFF : hResult;

        public static string HResultToMessage(int hResult) => new Win32Exception(HResultToWin32(hResult)).Message;
    }
}
