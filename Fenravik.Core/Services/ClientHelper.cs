using System.Reflection;
using System.Text.Json;
using Fenravik.Core.Models;
using Fenravik.Core.Utils;

namespace Fenravik.Core.Services;

/// <summary>
/// Keeps the client's version and partner code in client.json in the application data folder.
/// An IO failure is swallowed.
/// </summary>
public static class ClientHelper
{
    private static string MetadataPath => Path.Combine(LocalPaths.AppDataFolderPath, "client.json");

    public static async Task TryUpdateClientAsync(string version, string partnerCode)
    {
        try
        {
            Directory.CreateDirectory(LocalPaths.AppDataFolderPath);
            var json = JsonSerializer.Serialize(new ClientMetadataModel { Version = version, PartnerCode = partnerCode });
            await File.WriteAllTextAsync(MetadataPath, json).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Read synchronously, because callers block on the result from the UI thread. Without a
    /// stored file the running program's version is given.
    /// </summary>
    public static Task<ClientMetadataModel> TryGetClientMetadataAsync()
    {
        ClientMetadataModel? metadata = null;
        try
        {
            if (File.Exists(MetadataPath))
                metadata = JsonSerializer.Deserialize<ClientMetadataModel>(File.ReadAllText(MetadataPath));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
        }
        metadata ??= new ClientMetadataModel { Version = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? string.Empty };
        return Task.FromResult(metadata);
    }
}
