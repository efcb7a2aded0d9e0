using System.Runtime.CompilerServices;

namespace ezFinder.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// Points the per-user application data folder at a new temporary folder before any test
    /// reads LocalPaths.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        var folder = Directory.CreateTempSubdirectory("ezFinder.Tests.").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
    }
}
