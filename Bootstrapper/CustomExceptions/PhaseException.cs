namespace Bootstrapper.CustomExceptions;

/// <summary>
/// Wraps a failure in an engine event handler; the HRESULT is the wrapped one, which the engine takes as the status.
/// </summary>
internal class PhaseException : Exception
{
    public PhaseException(Exception ex) : base(ex.Message, ex)
    {
        HResult = ex.HResult;
    }
}
