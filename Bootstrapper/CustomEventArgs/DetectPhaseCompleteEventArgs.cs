/*
 * Event arguments that carry one LaunchAction, fixed at construction and read-only.
 */
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper.CustomEventArgs;

internal class DetectPhaseCompleteEventArgs(LaunchAction followupAction) : EventArgs
{
    public LaunchAction FollowupAction { get; } = followupAction;
}
