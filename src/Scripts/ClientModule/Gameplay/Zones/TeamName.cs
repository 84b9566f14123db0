/// <summary>
/// The two team names, red then blue.
/// </summary>
public enum TeamName
{
    Red,
    Blue
}
