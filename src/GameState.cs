/*
 * Top-level game state: in the lobby or in a slot machine.
 */
using UnityEngine;

public enum GameState
{
	Lobby,
	SlotMachine,
}
