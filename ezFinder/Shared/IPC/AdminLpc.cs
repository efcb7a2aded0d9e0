using System.IO.Pipes;
using System.Text.Json;

namespace Shared.IPC;

// ---- Named pipe names (global) ----
internal static class AdminLpc
{
    /// <summary>
    /// Both ends must use these exact names to find the same pipes.
    /// </summary>
    public const string CmdPipe = "ezFinder.Admin.Cmd";     // client --> admin
    public const string EventPipe = "ezFinder.Admin.Events";
}
