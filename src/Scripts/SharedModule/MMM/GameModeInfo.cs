/// <summary>
/// A game mode name with a ranked flag, unranked unless stated.
/// </summary>
public class GameModeInfo
{
    public string Mode;
    public bool Ranked;

    public GameModeInfo(string mode, bool ranked = false)
    {
        Mode = mode;
        Ranked = ranked;
    }
}
