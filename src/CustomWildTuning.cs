/*
 * Declares a custom mechanic with no members of its own beyond CustomMechanics.
 */
using UnityEngine;

public class CustomWildTuning : CustomMechanics { }
