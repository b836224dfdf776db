// Stand-in for CUDLR (CUDLR.Server): the remote debug console; finds the [Command] methods, runs typed lines on the frame loop, keeps the log and serves it over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

namespace CUDLR
{
	public class Server : MonoBehaviour
	{
		/// <summary>The port the console listens on, on 127.0.0.1; read when a Server starts.</summary>
		public static int Port = 55055;

		private const int MaxLogLines = 1000;

		private static Server _instance;
		private static HttpListener _listener;
		private static Thread _listenerThread;
		private static Dictionary<string, CommandAttribute> _commands;

		private static readonly Queue<KeyValuePair<string, QueuedCommand>> _queue = new Queue<KeyValuePair<string, QueuedCommand>>();
		private static readonly List<string> _log = new List<string>();
		private static bool _loggingHooked;

		/// <summary>True while the HTTP console is listening.</summary>
		public static bool Enabled
		{
			get { return _listener != null && _listener.IsListening; }
		}

		/// <summary>
		/// Runs a typed line as the console would: the command name is matched, the rest split into
		/// its args, and the command runs on the frame loop through the same queue as the HTTP
		/// console's lines. Creates the console (and its HTTP server) when there is none yet.
		/// </summary>
		public static void Run(string commandLine)
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("CUDLR");
				DontDestroyOnLoad(go);
				go.AddComponent<Server>();
			}
			Enqueue(commandLine);
		}

		/// <summary>The first Server runs the queue; every Server added tries to listen (on the current Port) while none is listening.</summary>
		void Awake()
		{
			if (_instance == null)
				_instance = this;
			HookLog();
			StartListening();
		}

		void Update()
		{
			if (_instance != this)
				return;
			while (true)
			{
				KeyValuePair<string, QueuedCommand> queued;
				lock (_queue)
				{
					if (_queue.Count == 0)
						break;
					queued = _queue.Dequeue();
				}
				UnityEngine.Debug.Log("> " + queued.Key);
				if (queued.Value.command == null)
					UnityEngine.Debug.Log("Command not found: " + queued.Key);
				else
					Execute(queued.Value);
			}
		}

		void OnDestroy()
		{
			if (_instance != this)
				return;
			_instance = null;
			StopListening();
		}

		void OnApplicationQuit()
		{
			StopListening();
		}

		private static void HookLog()
		{
			if (_loggingHooked)
				return;
			_loggingHooked = true;
			Application.logMessageReceived += OnLogMessage;
		}

		private static void OnLogMessage(string condition, string stackTrace, LogType type)
		{
			string line = type == LogType.Log ? condition : type + ": " + condition;
			lock (_log)
			{
				_log.Add(line);
				if (_log.Count > MaxLogLines)
					_log.RemoveRange(0, _log.Count - MaxLogLines);
			}
		}

		private static void StartListening()
		{
			if (Enabled)
				return;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			try
			{
				listener.Start();
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("CUDLR: can't listen on 127.0.0.1:" + Port + ": " + e.Message);
				listener.Close();
				return;
			}
			_listener = listener;
			_listenerThread = new Thread(() => Listen(listener)) { IsBackground = true, Name = "CUDLR" };
			_listenerThread.Start();
		}

		private static void StopListening()
		{
			HttpListener listener = _listener;
			_listener = null;
			if (listener == null)
				return;
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private static void Listen(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception)
				{
					// The client went away mid-answer; nothing to do.
				}
			}
		}

		/// <summary>GET /console/run?command=... queues the line; GET /console/out gives the log, one line each.</summary>
		private static void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimEnd('/');
			string body;
			int status = 200;
			if (path == "/console/run")
			{
				string command = context.Request.QueryString["command"];
				if (!string.IsNullOrEmpty(command))
					Enqueue(command);
				body = "";
			}
			else if (path == "/console/out")
			{
				lock (_log)
					body = string.Join("\n", _log);
			}
			else
			{
				status = 404;
				body = "not found";
			}
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// Finds the line's command (the longest run of leading words naming one, in any case) and
		/// queues it with the remaining words as args, for the frame loop to echo and run; a line
		/// naming no command is queued to be reported as not found.
		/// </summary>
		private static void Enqueue(string commandLine)
		{
			string[] words = Split(commandLine);
			Dictionary<string, CommandAttribute> commands = Commands();
			QueuedCommand queued = new QueuedCommand();
			for (int count = words.Length; count > 0; count--)
			{
				CommandAttribute command;
				if (!commands.TryGetValue(string.Join(" ", words, 0, count).ToLowerInvariant(), out command))
					continue;
				string[] args = new string[words.Length - count];
				Array.Copy(words, count, args, 0, args.Length);
				queued = new QueuedCommand { command = command, args = args };
				break;
			}
			lock (_queue)
				_queue.Enqueue(new KeyValuePair<string, QueuedCommand>(commandLine, queued));
		}

		private static void Execute(QueuedCommand queued)
		{
			try
			{
				queued.command.Run(queued.args);
			}
			catch (TargetInvocationException e)
			{
				UnityEngine.Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}

		/// <summary>Splits on white space; text in double quotes stays one word, without its quotes.</summary>
		private static string[] Split(string commandLine)
		{
			List<string> words = new List<string>();
			StringBuilder word = new StringBuilder();
			bool inQuotes = false;
			bool hasWord = false;
			foreach (char c in commandLine ?? "")
			{
				if (c == '"')
				{
					inQuotes = !inQuotes;
					hasWord = true;
				}
				else if (char.IsWhiteSpace(c) && !inQuotes)
				{
					if (hasWord)
						words.Add(word.ToString());
					word.Length = 0;
					hasWord = false;
				}
				else
				{
					word.Append(c);
					hasWord = true;
				}
			}
			if (hasWord)
				words.Add(word.ToString());
			return words.ToArray();
		}

		/// <summary>Every static [Command] method of the loaded assemblies taking no args or a string[], by lower-case name.</summary>
		private static Dictionary<string, CommandAttribute> Commands()
		{
			lock (_queue)
			{
				if (_commands != null)
					return _commands;
				Dictionary<string, CommandAttribute> commands = new Dictionary<string, CommandAttribute>();
				Assembly own = typeof(CommandAttribute).Assembly;
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (assembly != own && !References(assembly, own))
						continue;
					Type[] types;
					try
					{
						types = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = Array.FindAll(e.Types, t => t != null);
					}
					foreach (Type type in types)
					{
						foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
						{
							CommandAttribute attribute = method.GetCustomAttribute<CommandAttribute>(false);
							if (attribute == null)
								continue;
							ParameterInfo[] parameters = method.GetParameters();
							if (parameters.Length > 1 || parameters.Length == 1 && parameters[0].ParameterType != typeof(string[]))
							{
								UnityEngine.Debug.LogWarning("CUDLR: command '" + attribute.m_command + "' skipped: it must take no args or a string[]");
								continue;
							}
							attribute.m_method = method;
							commands[attribute.m_command.ToLowerInvariant()] = attribute;
						}
					}
				}
				_commands = commands;
				return _commands;
			}
		}

		/// <summary>Only an assembly referencing CommandAttribute's own can carry commands.</summary>
		private static bool References(Assembly assembly, Assembly own)
		{
			string name = own.GetName().Name;
			foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
			{
				if (reference.Name == name)
					return true;
			}
			return false;
		}
	}
}
