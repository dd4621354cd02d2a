namespace DigitalColoring
{
    /// <summary>
    /// Imported by WatchVideoPopup; it holds no member that the game uses.
    /// </summary>
    public static class GameDefine
    {
    }
}
