namespace Assets.Platform.MiniGames.SlotMachine.Scripts
{
    /// <summary>
    /// Which way a slot reel's images scroll.
    /// </summary>
    public enum ESpinDirection
    {
        Down,
        Up
    }
}
