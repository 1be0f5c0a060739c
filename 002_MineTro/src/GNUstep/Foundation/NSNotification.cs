namespace GNUstep.Foundation
{
    /// <summary>
    /// A notification of the GNUstep port, passed to NSCallback delegates.
    /// </summary>
    public class NSNotification
    {
    }
}
