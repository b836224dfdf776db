/*
 * Keeps a rolling in-memory log of up to 200 messages and uploads it through RemoteSaves whenever
 * an exception is logged. Unity log messages, FC.Debug log callbacks and unhandled AppDomain
 * exceptions all go to the static HandleLog, which raises _logCallback; the active instance
 * subscribes Console_logCallback to that event in Awake. Unhandled exceptions are held in static
 * fields and processed later from Update, which Start disables and a coroutine re-enables once an
 * exception arrives. GetLogDump joins the queued messages, trims them by size and puts client
 * debug info in front.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class ConsoleLog : MonoBehaviour
{
    public Queue<string> _logs = new Queue<string>();

    public static ConsoleLog instance;
    FileStream _logFs;

    StringBuilder _sb = new StringBuilder();

    const int MAX_CRASH_LOG_SIZE = 20000;
    public static event System.Action<string, string, LogType> _logCallback;

    public static event System.Action<object, System.UnhandledExceptionEventArgs> _onUnhandledException;

    int _logLineTerminatorLen;
    byte[] _logLineTerminator = "\n".GetBytes();

    /// <summary>
    /// Only the first instance in play mode attaches handlers. A later instance deactivates itself
    /// and returns before it sets instance, so the first one stays the singleton. Outside play mode
    /// no handlers are attached, but instance is still set.
    /// </summary>
    void Awake()
    {
        if( Application.isPlaying )
        {
            if(instance != null)
            {
                gameObject.SetActive(false);
                return;                
            }

            System.AppDomain.CurrentDomain.UnhandledException += OnUnresolvedException;
            Application.logMessageReceived += HandleLog;
            FC.Debug._handleLogCallback += HandleLog;
            _logCallback += Console_logCallback;
        }
        
        //singleton
        instance = this;
        DontDestroyOnLoad(this);
    }

    string GetLogFilename()
    {
        return string.Format("{0}/log.txt", Application.persistentDataPath );
    }
    
    /// <summary>
    /// Static so any caller can log without holding the instance. It does nothing while no
    /// subscriber exists, for example before any instance has run Awake.
    /// </summary>
    public static void HandleLog (string logMessage, string stackTrace, LogType type)
    {
        if(_logCallback != null)
        {
            _logCallback(logMessage, stackTrace, type);
        }
    }

    /// <summary>
    /// These hold the latest unhandled exception until Update processes it. A second exception that
    /// arrives before then overwrites the first.
    /// </summary>
    static object _sender;
    static System.UnhandledExceptionEventArgs _args;
    /// <summary>
    /// Runs only while enabled, which WaitForException sets once an exception is stored. Clearing
    /// the fields afterwards means each stored exception is processed once.
    /// </summary>
    void Update()
    {
        if (_sender != null)
        {
            ProcessException(_sender, _args);
            _sender = null;
            _args = null;
        }
    }

    /// <summary>
    /// This handler can be raised outside Unity's frame loop, so it only stores the event and
    /// leaves the processing to Update.
    /// </summary>
    public void OnUnresolvedException( object sender, System.UnhandledExceptionEventArgs args )
    {
        _sender = sender;
        _args = args;
        FC.Debug.LogWarning("OnUnresolvedException!");
    }

    /// <summary>
    /// Raises _onUnhandledException first, even when args is null. It then logs through HandleLog
    /// as LogType.Exception, which makes Console_logCallback upload a dump.
    /// </summary>
    void ProcessException(object sender, System.UnhandledExceptionEventArgs args)
    {
        if(_onUnhandledException != null)
        {
            _onUnhandledException(sender, args);
        }

        if (args == null)
        {
            return;
        }

        if(args.ExceptionObject == null)
        {
            return;
        }

        try
        {
            // An exception object, of the exact type or a subclass, is logged with its text,
            // message, termination flag and stack trace. Any other object is logged through its
            // ToString.
            System.Type exceptionType = args.ExceptionObject.GetType();
            if( exceptionType.IsSubclassOf( typeof( System.Exception ) ) ||
                exceptionType == typeof( System.Exception ) 
                )
            {
                System.Exception e = (System.Exception)args.ExceptionObject;
                HandleLog("OnUnresolvedException\n" + e.ToString() 
                    + ": " + e.Message
                    + "\nisTerminating(" + args.IsTerminating.ToString() + ")"
                    , e.StackTrace, LogType.Exception);
            }
            else
            {
                string extraInfo = "unknown";
                if(args.ExceptionObject != null)
                {
                    extraInfo = args.ExceptionObject.ToString();
                }

                HandleLog("OnUnresolvedException: Unknown Exception Type: " + extraInfo, string.Empty, LogType.Exception);
            }
        }
        catch(System.Exception e)
        {
            // A failure while formatting the exception is itself logged, so the event still
            // reaches the log.
            HandleLog("OnUnresolvedException: Failed to resolve exception: " 
                + e.GetType() + ": " + e.Message, e.StackTrace, LogType.Exception);
        }
    }

    /// <summary>
    /// With stackTrace true, a marker and the current call stack are queued first, so they appear
    /// at the end of the uploaded dump. This upload passes a null message.
    /// </summary>
    public void SendLogDump(bool stackTrace, RemoteSaves.LogDumpType logDumpType = RemoteSaves.LogDumpType.GenericError)
    {
        if(stackTrace)
        {
            AddMessage("ERROR!");
	        AddMessage(StackTraceUtility.ExtractStackTrace());
        }

        RemoteSaves.instance.UploadLogDump(GetLogDump(), logDumpType, null);
    }

    /// <summary>
    /// For an exception, the message, the type and the stack trace are queued as three entries
    /// before GetLogDump runs, so the upload includes them. Messages containing "OOSException" are
    /// tagged OOS. For other log types only the message is queued and the stack trace is dropped.
    /// </summary>
    void Console_logCallback (string logMessage, string stackTrace, LogType type)
    {
        if(type == LogType.Exception)
        {
            AddMessage(logMessage);
	        AddMessage(type.ToString());
	        AddMessage(stackTrace);
            
            string logDump = GetLogDump();
            RemoteSaves.LogDumpType logDumpType = RemoteSaves.LogDumpType.GenericError;
            if (logMessage.Contains("OOSException"))
            {
                logDumpType = RemoteSaves.LogDumpType.OOS;
            }
            RemoteSaves.instance.UploadLogDump(logDump, logDumpType, logMessage);
        }
        else
        {
            AddMessage(logMessage);
        }
    }

    /// <summary>
    /// Update stays off until an exception is stored; the coroutine checks for one every frame.
    /// </summary>
    void Start()
    {
        enabled = false;
        StartCoroutine( WaitForException() );
    }

    private System.Collections.IEnumerator WaitForException()
    {
        while (true)
        {
            if (_sender != null)
            {
                enabled = true;
            }
            yield return null;
        }
    }

    public void AddMessage(string msg)
    {
        AddMessage(msg,false);
    }

    /// <summary>
    /// Empty messages are skipped. Once the queue passes 200 entries the oldest ones are dropped,
    /// so it never holds more than 200.
    /// </summary>
    public void AddMessage(string msg, bool alsoLog)
    {
        if(msg.IsEmpty())
        {
            return;
        }

        _logs.Enqueue(msg);
        while( _logs.Count > 200 )
        {
            _logs.Dequeue();
        }
    }

    public void Clear()
    {
        _logs.Clear();
    }

    /// <summary>
    /// Keeps only the newest numMessages entries, with msgWeight counting back from the newest
    /// entry as 1. With 5 entries and numMessages 2, indices 3 and 4 get weights 2 and 1 and are
    /// kept. A value of zero or less returns an empty string. _sb is shared with GetLogDump and
    /// Display, so each method resets it first.
    /// </summary>
    public string GetLogDumpRaw(int numMessages)
    {
        _sb.Length = 0;
        int count = _logs.Count;
        int logIndex = 0;
        foreach (string s in _logs)
        {
            int msgWeight = count - logIndex;
            if (msgWeight <= numMessages)
            {
                _sb.AppendLine(s);
            }
            logIndex++;
        }

        return _sb.ToString();
    }

    public string GetLogDump()
    {
        _sb.Length = 0;
        foreach (string s in _logs)
        {
            _sb.AppendLine(s);
        }

        StringBuilder logDebug = new StringBuilder();
        // Size is estimated at two bytes per char and capped at 30000. For 20000 chars the
        // estimate is 40000, so (40000-30000)/2 = 5000 chars are cut from the front, leaving 15000
        // chars (an estimate of 30000). The cut removes the oldest text and can split a line.
        int logLineTerminatorLen = 2;
        int maxSize = 30000;
        int bytesCount = _sb.Length * logLineTerminatorLen;
        logDebug.AppendLine("\n\nlog dump size: " + bytesCount);
        if (bytesCount >= maxSize)
        {
            logDebug.AppendLine("log dump was greater than maxSize: " + bytesCount);
            _sb.Remove(0, (bytesCount - maxSize)/logLineTerminatorLen);
            bytesCount = _sb.Length * logLineTerminatorLen;
            logDebug.AppendLine("new size: " + bytesCount);
        }

        // Each piece is inserted at index 0, so they go in reverse order. The result reads: size
        // info, separator, client debug info, separator, then the log lines.
        _sb.Insert(0, "\n===================================================\n");
        _sb.Insert(0, HelperMethods.GetClientDebugInfo());
        _sb.Insert(0, "\n===================================================\n");
        _sb.Insert(0, logDebug.ToString());
        return _sb.ToString();
    }
    
    /// <summary>
    /// Trims the queue itself down to the newest 20 entries, so older ones are lost, then rebuilds
    /// _sb from what remains.
    /// </summary>
    private void Display()
    {
        _sb.Length = 0;
        while( _logs.Count > 20 )
        {
           _logs.Dequeue();
        }

        foreach(string s in _logs)
        {
            _sb.AppendLine(s);
        }
    }

    /// <summary>
    /// Every 5 seconds this drops the oldest entry and redisplays, then reschedules itself while
    /// entries remain.
    /// </summary>
    private System.Collections.IEnumerator UnloadNextMessage()
    {
        yield return new WaitForSeconds(5);
        if(_logs.Count > 0)
        {
            _logs.Dequeue();
            Display();
        }

        if(_logs.Count > 0)
        {
            StartCoroutine( UnloadNextMessage() );
        }
    }
    
    private string EscapeQuotes(string str)
    {
        return str.Replace("\"", "\\\"").Replace("'","'");
    }

    /// <summary>
    /// Runs JavaScript in the hosting web page. The message is URL-escaped before it is placed
    /// inside a single-quoted string literal.
    /// </summary>
    private void WebLog( string message )
    {
        Application.ExternalEval(string.Format("console.log('{0}');", WWW.EscapeURL( message ) ) );
    }

    private void WebLogWarning( string message )
    {
        Application.ExternalEval(string.Format("console.log('WARNING! {0}');", WWW.EscapeURL( message ) ) );
    }

    private void WebLogError( string message )
    {
        Application.ExternalEval(string.Format("console.log('ERROR! {0}');", WWW.EscapeURL( message ) ) );
        
    }
}
