/*
 * Application states numbered from zero in declared order; Initializing is the default value.
 */
namespace Bootstrapper.Enums;

public enum BaStateEnum
{
    Initializing,
    Detecting,
    Waiting,
    Planning,
    Applying,
    Applied,
    Failed,
    Cancelled,
}
