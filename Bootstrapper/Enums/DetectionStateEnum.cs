/*
 * Two-valued detection result; Absent is zero and so the default value.
 */
namespace Bootstrapper.Enums;

public enum DetectionStateEnum
{
    Absent,
    Present,
}
