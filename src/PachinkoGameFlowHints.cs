using System.Collections.Generic;
using UnityEngine;

// these hints are triggered while the player is playing the pachinko game.
public class PachinkoGameFlowHints : MonoBehaviour
{
    private PachinkoGame _game;

    /// <summary>
    /// OnPickForRound has no handler wired up here.
    /// </summary>
    public enum GameEvent
    {
        OnStart,
        OnBallDrop,
        OnPickForRound,
    };

    public enum Condition
    {
        None = 0,
        NumOfBallsEqualTo,
        NumOfBallsGreaterThen,
        NumOfBallsLessThen,
        NumOfBallsInRange,
    };

    [System.Serializable]
    public class Message
    {
        public GameEvent _gameEvent;
        public string _text;
        public Condition _condition;
        public int _arg1;
        public int _arg2;
    };

    // List of all messages to show during the game
    // Messages must meet all required conditions to be triggered
    // A message is just an environment => message => condition mapping
    // Sorted in order of priority, each event will trigger the highest priority message that can be shown given the conditions for that event.
    // If a good message is not found, then show no message.
    public List<Message> _messages = new List<Message>();

    void Start()
    {
        // set up events...
        _game = GetComponent<PachinkoGame>();
        _game.OnStart += OnStart;
        _game.OnBallDrop += OnBallDrop;
    }

    void OnStart(PachinkoGame game)
    {
        Message msg = TryShowMessage(GameEvent.OnStart);
    }

    void OnBallDrop(PachinkoGame game)
    {
        Message msg = TryShowMessage(GameEvent.OnBallDrop);
    }

    // go through all messages, and check if it can be shown. Show the first message that passes the checks. If no message is found, show nothing.
    Message TryShowMessage(GameEvent ev, object arg = null)
    {
        foreach (Message msg in _messages)
        {
            if (msg._gameEvent == ev && CheckCondition(msg, arg))
            {
                FormatAndShowMessage(msg, arg);
                return msg;
            }
        }

        return null;
    }

    void FormatAndShowMessage(Message msg, object arg)
    {
        string str = FormatString(msg, arg);

        DoShowMessage(str);
    }

    void DoShowMessage(string input)
    {
        _game._helpText.text = input;
    }

    bool CheckCondition(Message msg, object arg)
    {
        if (msg._condition == Condition.None)
        {
            return true;
        }
        else if (msg._condition == Condition.NumOfBallsEqualTo)
        {
            // All ball-count checks truncate _ballsRemaining to an int.
            return (int)_game._ballsRemaining == msg._arg1;
        }
        else if (msg._condition == Condition.NumOfBallsGreaterThen)
        {
            return (int)_game._ballsRemaining > msg._arg1;
        }
        else if (msg._condition == Condition.NumOfBallsLessThen)
        {
            return (int)_game._ballsRemaining < msg._arg1;
        }
        else if (msg._condition == Condition.NumOfBallsInRange)
        {
            // Range check is half-open: arg1 is included and arg2 is excluded.
            return (int)_game._ballsRemaining >= msg._arg1 && (int) _game._ballsRemaining < msg._arg2;
        }
        else
        {
			FC.Debug.LogError("Message condition not supported.");
        }

        return false;
    }

    string FormatString(Message msg, object arg)
    {
        string str = msg._text;
        // Square brackets are removed from the text, and %BALLS% is replaced with the remaining
        // ball count.
        str = str.Replace("[", string.Empty);
        str = str.Replace("]", string.Empty);

        str = str.Replace("%BALLS%", _game._ballsRemaining.ToString("N0"));

        return str;
    }
}
