/*
 * Declares a custom mechanics type with no members of its own.
 */
using UnityEngine;

public class CustomWildDuelTuning : CustomMechanics
{
}
