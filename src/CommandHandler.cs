/// <summary>
/// A callback that Transport runs for each server command of the name it was added for.
/// </summary>
internal delegate void CommandHandler(Command cmd);
