using System;

/// <summary>
/// A camera found by the EDSDK: the camera reference that sessions, properties and commands take.
/// </summary>
public class DSLRCamera
{
    public IntPtr Ref { get; private set; }

    public DSLRCamera(IntPtr camRef)
    {
        Ref = camRef;
    }
}

/// <summary>
/// Errors of the DSLR capture that DSLRManager reports to its listeners.
/// </summary>
public enum CustomError
{
    OK,
    CaptureFail
}
