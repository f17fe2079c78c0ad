using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public class MessageHistoryDisplay : MonoBehaviour
{
    public List<Text> OutputLineList = new List<Text>();
    public TextFade Fader;
    private List<string> _lastMsgList = new List<string>();
    private string _lastMsg;
    private int _lastHistorySize;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        _displayLastMessages();
    }

    public void ClearDisplay()
    {
        foreach (Text outputLine in OutputLineList)
        {
            outputLine.text = "";
        }
    }

    private void _displayLastMessages()
    {
        MessageHistory logger = MessageHistory.Instance;
        int numLines = OutputLineList.Count;

        for (int i = 0; i < numLines; i++)
        {
            // For example, with 5 entries and 3 lines, the lines show entries 4, 3 and 2.
            int msgIndex = logger.EntryList.Count - 1 - i;

            // msgIndex never exceeds Count - 1 because i is at least 0, so this only catches an
            // empty log.
            if (logger.EntryList.Count == 0 || msgIndex > logger.EntryList.Count - 1)
            {
                // Log is empty or index is greater than bounds, clear the line
                OutputLineList[i].text = "";
                continue;
            }

            // When there are fewer messages than lines, the extra lines keep their previous text.
            // ClearDisplay blanks them.
            if (msgIndex >= 0)
            {
                string msg = logger.EntryList[msgIndex].Message;
                OutputLineList[i].text = msg;
            }
        }

        // The fade restarts whenever the entry count changes, not when text changes.
        if (_isNewText())
        {
            Fader.ShowColor();
            _lastMsg = _getLatestMsg();
        }
    }


    /// <summary>
    /// Stores the new count, so each change is reported only once.
    /// </summary>
    private bool _isNewText()
    {
        int currHistorySize = MessageHistory.Instance.EntryList.Count;
        bool isNewText = currHistorySize != _lastHistorySize;

        if (isNewText)
        {
            _lastHistorySize = currHistorySize;
        }

        return isNewText;
    }

    /// <summary>
    /// Gets the currently displayed messages in the message log window.
    /// </summary>
    private List<string> _gatherCurrentMessages()
    {
        List<string> msgList = new List<string>();

        foreach(Text outputLine in OutputLineList)
        {
            msgList.Add(outputLine.text);
        }


        return msgList;
    }

    private string _getLatestMsg()
    {
        List<string> msgList = _gatherCurrentMessages();

        if (msgList.Count < 1)
        {
            return "";
        }

        return msgList[0]; // latest message is at top of list
    }
}
