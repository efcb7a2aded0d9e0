using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Fenravik.Core.Utils;

public static class JsonUtil
{
    /// <summary>
    /// Reads a JSON file protected with the Windows data-protection API for the current user. A
    /// missing or unreadable file gives a new T.
    /// </summary>
    public static T GetData_Decrypt<T>(string path) where T : new()
    {
        try
        {
            var bytes = ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser);
            return JsonSerializer.Deserialize<T>(Encoding.UTF8.GetString(bytes)) ?? new T();
        }
        catch (Exception)
        {
            return new T();
        }
    }
}
