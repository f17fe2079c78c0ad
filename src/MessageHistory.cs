/*
 * Keeps one shared, lazily created, append-only list of log records. The private constructor
 * forces use of Instance, and the one-argument Record stores the message at level Info.
 */
using System.Collections.Generic;

/// <summary>
/// For now only supports single player.
/// </summary>
public class MessageHistory
{
    public List<MessageLogRecord> EntryList = new List<MessageLogRecord>();
    private static MessageHistory _instance;

    private MessageHistory() { }

    public static MessageHistory Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MessageHistory();
            }

            return _instance;
        }
    }

    public void Record(LogLevel level, string msg)
    {
        MessageLogRecord record = new MessageLogRecord(level, msg);
        EntryList.Add(record);
    }

    public void Record(string msg)
    {
        MessageLogRecord record = new MessageLogRecord(msg);
        EntryList.Add(record);
    }
}
