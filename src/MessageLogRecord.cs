/// <summary>
/// Holds one log message and its level. The one-argument constructor sets the level to Info.
/// </summary>
public class MessageLogRecord
{
    public string Message;
    public LogLevel Level;

    public MessageLogRecord(LogLevel level, string message)
    {
        Message = message;
        Level = level;
    }

    public MessageLogRecord(string message){
        Message = message;
        Level = LogLevel.Info;
    }
}
