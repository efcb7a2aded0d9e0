/*
 * Error kinds the bootstrapper can report; None is zero, the default value.
 */
namespace Bootstrapper.Enums;

public enum BaErrorTypeEnum
{
    None,
    InstalledUpperVersion,
    NotConnectedInternet,
}
