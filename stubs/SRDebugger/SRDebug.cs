// Stand-in for SRDebugger's entry point (SRDebug): the in-game debug panel is not built here; Init only
// marks the debugger as started.
public static class SRDebug
{
    public static bool IsInitialized { get; private set; }

    public static void Init()
    {
        IsInitialized = true;
    }
}
