/*
 * Which top-level UI is showing: lobby, slot machine, or a full-screen window.
 */
using UnityEngine;

public enum UiState
{
    Lobby,
    SlotMachine,
    FullScreenWindow
}
