namespace Fenravik.Core.Services;

/// <summary>
/// Holds a named system mutex; IsOwner tells whether this process created it.
/// </summary>
public sealed class MutexHelper : IDisposable
{
    public static readonly string Installer = $"{EnvConfig.ProgramName}.Installer";
    public static readonly string Update = $"{EnvConfig.ProgramName}.Update";

    private readonly Mutex _mutex;

    public bool IsOwner { get; }

    public MutexHelper(string name)
    {
        _mutex = new Mutex(true, name, out bool createdNew);
        IsOwner = createdNew;
    }

    public void Dispose()
    {
        if (IsOwner)
            _mutex.ReleaseMutex();
        _mutex.Dispose();
    }
}
