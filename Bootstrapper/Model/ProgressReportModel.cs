/*
 * Mutable holder for an optional message, an integer progress value and an optional package name.
 */
namespace Bootstrapper.Model;

internal class ProgressReportModel
{
    public string? Message { get; set; }
    public int Progress { get; set; }
    public string? PackageName { get; set; }
}
