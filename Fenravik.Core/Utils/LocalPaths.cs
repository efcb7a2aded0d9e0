/*
 * Builds per-user paths from the roaming ApplicationData folder plus EnvConfig names; each
 * property recomputes its path on every read.
 */
namespace Fenravik.Core.Utils;

/// <summary>
/// Per-user application data folder / DataRootFolderName / ProgramName, and the files under it.
/// </summary>
public static class LocalPaths
{
    /// <summary>
    /// With the shown EnvConfig values this gives %AppData%\Fenravik\ezFinder.
    /// </summary>
    public static string AppDataFolderPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), EnvConfig.DataRootFolderName, EnvConfig.ProgramName);

    public static string SettingPath => Path.Combine(AppDataFolderPath, "setting.json");

    public static string RecentUpdateInfoPath => Path.Combine(AppDataFolderPath, "recent_update.dat");

    public static string ProgramFolderPath => Path.Combine(AppDataFolderPath, "Program");

    /// <summary>
    /// For example %AppData%\Fenravik\ezFinder\Program\ezFinder.exe.
    /// </summary>
    public static string ExePath => Path.Combine(ProgramFolderPath, EnvConfig.ProgramName + ".exe");
}
