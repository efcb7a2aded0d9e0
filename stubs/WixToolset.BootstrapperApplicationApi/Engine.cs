// Stands in for the WiX Burn engine and its host: it starts the application with its engine and command, reads the
// bundle from BootstrapperApplicationData.xml, and runs detect, plan and apply for the bundle's packages.
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace WixToolset.BootstrapperApplicationApi;

public static class ManagedBootstrapperApplication
{
    public static void Run(IBootstrapperApplication application) =>
        application.Run(new Engine(application), new BootstrapperCommand(Environment.GetCommandLineArgs()[1..]));
}

public class BootstrapperCommand : IBootstrapperCommand
{
    public BootstrapperCommand(string[] args)
    {
        bool Has(string name) => args.Contains(name, StringComparer.OrdinalIgnoreCase);

        CommandLine = string.Join(' ', args);
        // Only these display switches are read in this stub; any other argument is ignored.
        Display = Has("/quiet") || Has("/silent") ? Display.None : Has("/passive") ? Display.Passive : Has("/embedded") ? Display.Embedded : Display.Full;
        // Every switch but /uninstall gives Install in this stub, /repair and /modify included,
        // unlike Burn, which maps those two to their own actions.
        Action = Has("/uninstall") ? LaunchAction.Uninstall : LaunchAction.Install;
    }

    public string CommandLine { get; }
    public Display Display { get; }
    public LaunchAction Action { get; }
    // This engine never suspends a run, so no run resumes.
    public ResumeType Resume { get; }
}

public class BootstrapperApplicationData
{
    internal static XElement Load() => XElement.Load(Path.Combine(AppContext.BaseDirectory, "BootstrapperApplicationData.xml"));

    public IBundleInfo Bundle { get; } = new BundleInfo(Load());
}

internal class BundleInfo(XElement data) : IBundleInfo
{
    public IDictionary<string, IPackageInfo> Packages { get; } = data.Elements("WixPackageProperties")
        .Select(p => new PackageInfo((string)p.Attribute("Package"), (string)p.Attribute("DisplayName")))
        .ToDictionary(p => p.Id, p => (IPackageInfo)p);

    public IPackageInfo AddRelatedBundleAsPackage(string productCode, RelationType relationType, bool perMachine, string version) =>
        Packages[productCode] = new PackageInfo(productCode, null);
}

internal record PackageInfo(string Id, string DisplayName) : IPackageInfo;

/// <summary>
/// Runs one phase at a time on the calling thread; a phase asked for by a handler (Apply from PlanComplete) runs
/// when the current one ends. The bundles installed on the machine are kept as lines "id upgradeCode version
/// perMachine" in registration.txt. Settings (environment): BURN_STANDIN_DIR is the folder of that file and of
/// log.txt (default: BurnStandIn in the temp folder); BURN_STANDIN_FAIL=step:hresult ends the step detect, plan,
/// acquire or execute with that status.
/// </summary>
public class Engine : IEngine
{
    private const int UserCancelled = unchecked((int)0x800704C7);

    private readonly IBootstrapperApplication _ba;
    private readonly string _dir = Environment.GetEnvironmentVariable("BURN_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "BurnStandIn");
    private readonly string _id;
    private readonly string _upgradeCode;
    private readonly bool _perMachine;
    private readonly string[] _packages;
    private readonly Dictionary<string, string> _variables = [];
    private readonly Queue<Action> _phases = new();
    private bool _running;
    private LaunchAction _action;
    private string[][] _related = [];

    public Engine(IBootstrapperApplication ba)
    {
        _ba = ba;
        var data = BootstrapperApplicationData.Load();
        var bundle = data.Element("WixBundleProperties");
        _id = (string)bundle.Attribute("Id");
        _upgradeCode = (string)bundle.Attribute("UpgradeCode");
        _perMachine = (string)bundle.Attribute("PerMachine") == "yes";
        _packages = data.Elements("WixPackageProperties").Select(p => (string)p.Attribute("Package")).ToArray();
        _variables["WixBundleName"] = (string)bundle.Attribute("DisplayName");
        _variables["WixBundleVersion"] = (string)bundle.Attribute("Version");
        Directory.CreateDirectory(_dir);
    }

    private string RegistrationPath => Path.Combine(_dir, "registration.txt");

    /// <summary>
    /// Detect, Plan and Apply run their phase on the calling thread before they return, unless a
    /// phase is already running, in which case the new one waits in the queue. Burn instead posts
    /// each request to its engine thread and returns at once.
    /// </summary>
    public void Detect() => Phase(() =>
    {
        var registered = ReadRegistrations();
        Raise(new DetectBeginEventArgs { RegistrationType = registered.Any(r => r[0] == _id) ? RegistrationType.Full : RegistrationType.None });
        _related = registered.Where(r => r[0] != _id && r[1] == _upgradeCode).ToArray();
        foreach (var r in _related)
            Raise(new DetectRelatedBundleEventArgs { ProductCode = r[0], RelationType = RelationType.Upgrade, Version = r[2], PerMachine = bool.Parse(r[3]) });
        foreach (var package in _packages)
        {
            Raise(new DetectPackageBeginEventArgs());
            Raise(new DetectPackageCompleteEventArgs { PackageId = package });
        }
        Fail("detect");
    }, status => Raise(new DetectCompleteEventArgs { Status = status }));

    public void Plan(LaunchAction action) => Phase(() =>
    {
        _action = action;
        Raise(new PlanBeginEventArgs());
        foreach (var package in _packages)
        {
            Raise(new PlanPackageBeginEventArgs());
            Raise(new PlanPackageCompleteEventArgs());
        }
        Fail("plan");
    }, status => Raise(new PlanCompleteEventArgs { Status = status }));

    public void Apply(IntPtr hwndParent) => Phase(() =>
    {
        bool install = _action is not (LaunchAction.Uninstall or LaunchAction.UnsafeUninstall);
        Raise(new ApplyBeginEventArgs { PhaseCount = install ? 2 : 1 });
        Raise(new RegisterBeginEventArgs());
        Raise(new RegisterCompleteEventArgs());
        if (install)
        {
            Raise(new CacheBeginEventArgs());
            for (int i = 0; i < _packages.Length; i++)
            {
                int overall = (i + 1) * 100 / _packages.Length;
                Raise(new CachePackageBeginEventArgs());
                Raise(new CacheAcquireBeginEventArgs());
                Raise(new CacheAcquireProgressEventArgs { PackageOrContainerId = _packages[i], OverallPercentage = overall });
                Raise(new CacheAcquireCompleteEventArgs { Status = Status("acquire") });
                Fail("acquire");
                Raise(new CacheVerifyBeginEventArgs());
                Raise(new CacheVerifyProgressEventArgs { PackageOrContainerId = _packages[i], OverallPercentage = overall });
                Raise(new CacheVerifyCompleteEventArgs());
                Raise(new CachePackageCompleteEventArgs());
            }
            Raise(new CacheCompleteEventArgs());
        }

        // An install replaces the related bundles: they are removed before its packages run.
        string[] ids = install ? [.. _related.Select(r => r[0]), .. _packages] : _packages;
        Raise(new ExecuteBeginEventArgs());
        for (int i = 0; i < ids.Length; i++)
        {
            Raise(new ExecutePackageBeginEventArgs());
            Fail("execute");
            Raise(new ExecuteProgressEventArgs { PackageId = ids[i], ProgressPercentage = 100, OverallPercentage = (i + 1) * 100 / ids.Length });
            Raise(new ExecutePackageCompleteEventArgs());
        }
        Raise(new ExecuteCompleteEventArgs());

        if (!install)
        {
            Raise(new UnregisterBeginEventArgs());
            Raise(new UnregisterCompleteEventArgs());
        }
        var kept = ReadRegistrations().Where(r => r[0] != _id && !(install && r[1] == _upgradeCode)).Select(r => string.Join(' ', r));
        File.WriteAllLines(RegistrationPath, install ? kept.Append($"{_id} {_upgradeCode} {_variables["WixBundleVersion"]} {_perMachine}") : kept);
    }, status => Raise(new ApplyCompleteEventArgs { Status = status }));

    /// <summary>
    /// The exit code in this stub is only written to the log and Shutdown is raised at once, unlike
    /// Burn, which ends the bundle with that code as its result.
    /// </summary>
    public void Quit(int exitCode)
    {
        Log(LogLevel.Standard, $"Quit with exit code {exitCode}");
        Raise(new ShutdownEventArgs());
    }

    public void Log(LogLevel level, string message) =>
        File.AppendAllText(Path.Combine(_dir, "log.txt"), $"{DateTime.Now:s} {level}: {message}{Environment.NewLine}");

    // No parent bundle runs this one, so none asks to cancel.
    public int SendEmbeddedProgress(int progressPercentage, int overallPercentage) => 0;

    /// <summary>
    /// Version.Parse throws on a version with a prerelease label or a leading "v", which Burn's own
    /// version comparison accepts.
    /// </summary>
    public int CompareVersions(string version1, string version2) => Version.Parse(version1).CompareTo(Version.Parse(version2));

    public bool ContainsVariable(string name) => _variables.ContainsKey(name);

    public string GetVariableString(string name) => _variables[name];

    public string GetVariableVersion(string name) => _variables[name];

    public void SetVariableString(string name, string value, bool formatted) => _variables[name] = value;

    private string[][] ReadRegistrations() =>
        File.Exists(RegistrationPath) ? File.ReadAllLines(RegistrationPath).Where(l => l.Length > 0).Select(l => l.Split(' ')).ToArray() : [];

    private void Phase(Action body, Action<int> complete)
    {
        _phases.Enqueue(() =>
        {
            int status = 0;
            try { body(); }
            catch (Exception ex) { status = ex.HResult; Log(LogLevel.Error, ex.Message); }
            try { complete(status); }
            catch (Exception ex) { Log(LogLevel.Error, ex.ToString()); }
        });
        if (_running) return;
        _running = true;
        try { while (_phases.TryDequeue(out var next)) next(); }
        finally { _running = false; }
    }

    private void Raise<T>(T e) where T : EventArgs
    {
        _ba.Raise(e);
        // A handler that cancels ends the phase as cancelled by the user.
        if (e is CancellableHResultEventArgs { Cancel: true } or ResultEventArgs { Result: Result.Cancel })
            throw new COMException("Cancelled", UserCancelled);
    }

    private static int Status(string step)
    {
        var fail = Environment.GetEnvironmentVariable("BURN_STANDIN_FAIL")?.Split(':');
        return fail?[0] == step ? Convert.ToInt32(fail[1], 16) : 0;
    }

    private static void Fail(string step)
    {
        int status = Status(step);
        if (status != 0)
            throw new COMException($"{step} failed with 0x{status:X8}", status);
    }
}
