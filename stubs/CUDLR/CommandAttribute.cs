// Stand-in for CUDLR (CUDLR.CommandAttribute): marks a static method as a console command, run with the words typed after its name.
using System;
using System.Reflection;

namespace CUDLR
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class CommandAttribute : Attribute
	{
		public readonly string m_command;
		public readonly string m_help;
		public readonly bool m_runOnMainThread;

		/// <summary>The static method carrying the attribute, filled in when the commands are collected.</summary>
		internal MethodInfo m_method;

		public CommandAttribute(string cmd, string help, bool runOnMainThread = true)
		{
			m_command = cmd;
			m_help = help;
			m_runOnMainThread = runOnMainThread;
		}

		/// <summary>Calls the method: with args when it takes a string[], without when it takes nothing.</summary>
		internal void Run(string[] args)
		{
			ParameterInfo[] parameters = m_method.GetParameters();
			if (parameters.Length == 0)
				m_method.Invoke(null, null);
			else
				m_method.Invoke(null, new object[] { args });
		}
	}
}
