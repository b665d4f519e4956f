/// <summary>
/// Base of the game's loggers. Instance is the logger the start sets up for the whole game.
/// </summary>
abstract class ILogger
{
    public static ILogger Instance { get; set; }

    public abstract void Init();

    public abstract void Send(string message);

    public abstract void Send(string message, ErrorLevel level);

    public abstract void Send(string title, string message, ErrorLevel level);

    public abstract void AddExtra(string title, string value);

    public abstract void AddTag(string title, string value);
}
