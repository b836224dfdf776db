/*
 * Logs a checkpoint message; calls compile away unless LOADING_CHECKPOINT is defined.
 */
using System.Diagnostics;

public static class LoadingCheckpoint {
	[Conditional("LOADING_CHECKPOINT")]
	public static void Add(string what) {
		FC.Debug.Log(what);
	}
}
