/*
 * Static helpers for talking to a command pipe and reading its JSON replies. SendJson sends one
 * JSON request frame and reads one response frame per connection. The Get* readers pull typed
 * fields from a parsed reply and fall back to defaults instead of failing. NormalizeDrive and
 * GetDriveList turn drive input into root paths such as "C:\", and the list holds only fixed,
 * ready NTFS volumes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace Shared.IPC
{
    internal class WorkerManager
    {
        /// <summary>
        /// Imported from kernel32. SetLastError lets a caller read the Win32 error code after a
        /// false return.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool SetDllDirectory(string path);

        public static string Json(object o)
        {
            return JsonSerializer.Serialize(o);
        }

        /// <summary>
        /// Connects to the local machine ("."), writes one frame and reads one frame. The using
        /// block disposes the pipe before returning. Any exception, including a connect timeout,
        /// returns false with resp left null.
        /// </summary>
        public static bool SendJson(object payload, int timeoutMs, [NotNullWhen(true)] out string? resp)
        {
            resp = null;
            try
            {
                using var pipe = new NamedPipeClientStream(".", AdminLpc.CmdPipe, PipeDirection.InOut);
                // Throws if no server accepts the connection within timeoutMs. The catch below
                // turns that into false.
                pipe.Connect(timeoutMs);
                var json = JsonSerializer.Serialize(payload);
                FrameIO.WriteFrame(pipe, json);
                resp = FrameIO.ReadFrame(pipe);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the property is missing or the number doesn't fit in an Int32. For
        /// example, 3000000000 or 1.5 give 0, so a caller can't tell an absent value from a real 0.
        /// </summary>
        public static int GetInt32(JsonElement root, string name)
        {
            if (root.TryGetProperty(name, out var v) && v.TryGetInt32(out int i)) return i;
            return 0;
        }

        public static long GetInt64(JsonElement root, string name)
        {
            if (root.TryGetProperty(name, out var v) && v.TryGetInt64(out long i)) return i;
            return 0;
        }

        /// <summary>
        /// A JSON null maps to "", the same result as a missing property.
        /// </summary>
        public static string GetString(JsonElement root, string name)
        {
            if (root.TryGetProperty(name, out var v)) return v.GetString() ?? "";
            return "";
        }

        /// <summary>
        /// Only the literals true and false count. A string "true" or the number 1 falls back to
        /// defaultValue.
        /// </summary>
        public static bool GetBool(JsonElement root, string name, bool defaultValue = false)
        {
            if (root.TryGetProperty(name, out var v))
            {
                if (v.ValueKind == JsonValueKind.True) return true;
                if (v.ValueKind == JsonValueKind.False) return false;
            }
            return defaultValue;
        }

        /// <summary>
        /// Keeps only the first non-blank character, uppercased. For example, " d:\foo " becomes
        /// "d:\foo" after trimming, then 'D', then "D:\". Null or whitespace input is returned
        /// unchanged.
        /// </summary>
        public static string NormalizeDrive(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return s;
            s = s.Trim();
            char c = char.ToUpperInvariant(s[0]);
            return $"{c}:\\";
        }

        public static List<string> GetDriveList()
        {
            var list = new List<string>();

            foreach (var d in DriveInfo.GetDrives())
            {
                if (d.DriveType == DriveType.Fixed && d.IsReady)
                {
                    string fs;
                    // Reading the format can throw. Such a drive is skipped so that one bad volume
                    // doesn't abort the whole list.
                    try { fs = d.DriveFormat; } catch { continue; }

                    if (string.Equals(fs, "NTFS", StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(d.RootDirectory.FullName);
                    }
                }
            }
            return list;
        }
    }
}
