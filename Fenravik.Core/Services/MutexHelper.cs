namespace Fenravik.Core.Services;

/// <summary>
/// Holds a named system mutex; IsOwner tells whether this process created it.
/// </summary>
public sealed class MutexHelper : IDisposable
{
    public static readonly string Installer = $"{EnvConfig.ProgramName}.Installer";
    public static readonly string Update = $"{EnvConfig.ProgramName}.Update";

    // A caller may drop the helper without Dispose; this set keeps its mutex open until Dispose or the end of the process.
    private static readonly HashSet<Mutex> Held = [];

    private readonly Mutex _mutex;

    public bool IsOwner { get; }

    public MutexHelper(string name)
    {
        _mutex = new Mutex(true, name, out bool createdNew);
        IsOwner = createdNew;
        lock (Held)
            Held.Add(_mutex);
    }

    public void Dispose()
    {
        lock (Held)
            Held.Remove(_mutex);
        if (IsOwner)
            _mutex.ReleaseMutex();
        _mutex.Dispose();
    }
}
