using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Game.Tests
{
	/// <summary>
	/// Runs a test's body on a fresh load of the game, the start and the tests, as the engine's
	/// domain reload gives each play a fresh start: the game's static state does not carry over
	/// from one boot to the next, and the start is shut down after it. The body may use the test
	/// object, not a local.
	/// </summary>
	public static class Fresh
	{
		static readonly string[] Reloaded = { "Game", "example", typeof(Fresh).Assembly.GetName().Name };

		sealed class Domain : AssemblyLoadContext
		{
			public Domain() : base("fresh game", true)
			{
			}

			protected override Assembly Load(AssemblyName name)
			{
				if (Array.IndexOf(Reloaded, name.Name) < 0)
					return null;
				return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
			}
		}

		public static void Run(Action body)
		{
			Domain domain = new Domain();
			object target = null;
			try
			{
				Assembly tests = domain.LoadFromAssemblyName(typeof(Fresh).Assembly.GetName());
				MethodBase method = tests.ManifestModule.ResolveMethod(body.Method.MetadataToken);
				if (!method.IsStatic)
					target = Activator.CreateInstance(method.DeclaringType, true);
				method.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			finally
			{
				Type start = domain.LoadFromAssemblyName(new AssemblyName("example")).GetType("Example.GameStart");
				start.GetMethod("Shutdown").Invoke(null, null);
				IDisposable disposable = target as IDisposable;
				if (disposable != null)
					disposable.Dispose();
				domain.Unload();
			}
		}
	}
}
