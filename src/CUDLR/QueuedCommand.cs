using UnityEngine;

namespace CUDLR
{
	// A command with args, split out and ready to run.
	struct QueuedCommand
	{
		/// <summary>
		/// As a struct, copying it copies the args reference, not the array.
		/// </summary>
		public CommandAttribute command;
		public string[] args;
	}
}
