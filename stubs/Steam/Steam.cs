// Stand-in for the Steam platform service (its client API): there is no Steam client here, so nothing is initialized.
public static class Steam
{
    /// How many times the game asked for initialization.
    public static int InitializeCount { get; private set; }

    public static void Initialize()
    {
        InitializeCount++;
    }
}
