/// <summary>
/// GameMode defines the type of game mode we are using.
/// </summary>
public enum GameMode {
    Campaign,
    Brawl
}
