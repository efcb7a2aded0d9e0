using Shared.IPC;
using System.IO.Pipes;
using System.Text.Json;
using System.Windows.Threading;

namespace ezFinder.Services;

/// <summary>
/// Reads the service's events from AdminLpc.EventPipe, one JSON frame each with the event name in
/// "Event", and raises them on the given dispatcher. While the service is away it waits for it and
/// connects again, until Dispose.
/// </summary>
public sealed class WorkerEvent : IDisposable
{
    private readonly Dispatcher _dispatcher;
    private readonly CancellationTokenSource _cts = new();

    /// <summary>(phase as MftPhase, percent 0-100, drive)</summary>
    public event Action<int, int, string>? IndexingProgressChanged;
    public event Action? IndexingCompleted;
    public event Action? IndexingFailed;
    /// <summary>(phase as MigrationPhase, value 0-100)</summary>
    public event Action<int, int>? MigrationEventReceived;
    /// <summary>(driveLetter, volumeGuid)</summary>
    public event Action<string, string>? FullScanEventReceived;

    public WorkerEvent(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
        _ = Task.Run(ListenAsync);
    }

    private async Task ListenAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                using var pipe = new NamedPipeClientStream(".", AdminLpc.EventPipe, PipeDirection.In, PipeOptions.Asynchronous);
                await pipe.ConnectAsync(_cts.Token);
                using var close = _cts.Token.Register(pipe.Dispose);
                // Ends with an exception when the service closes the pipe.
                while (true)
                {
                    var e = JsonSerializer.Deserialize<JsonElement>(FrameIO.ReadFrame(pipe));
                    _ = _dispatcher.BeginInvoke(() => Raise(e));
                }
            }
            catch
            {
                if (!_cts.IsCancellationRequested) await Task.Delay(1000);
            }
        }
    }

    private void Raise(JsonElement e)
    {
        switch (WorkerManager.GetString(e, "Event"))
        {
            case "IndexingProgress":
                IndexingProgressChanged?.Invoke(WorkerManager.GetInt32(e, "Phase"), WorkerManager.GetInt32(e, "Percent"), WorkerManager.GetString(e, "Drive"));
                break;
            case "IndexingCompleted": IndexingCompleted?.Invoke(); break;
            case "IndexingFailed": IndexingFailed?.Invoke(); break;
            case "Migration":
                MigrationEventReceived?.Invoke(WorkerManager.GetInt32(e, "Phase"), WorkerManager.GetInt32(e, "Value"));
                break;
            case "FullScan":
                FullScanEventReceived?.Invoke(WorkerManager.GetString(e, "DriveLetter"), WorkerManager.GetString(e, "VolumeGuid"));
                break;
        }
    }

    public void Dispose() => _cts.Cancel();
}
