/// <summary>
/// The GUI scene that a form or frame prefab belongs to.
/// </summary>
public enum GuiSceneType
{
    Auth,
    Lobby,
    Tutorial
}
