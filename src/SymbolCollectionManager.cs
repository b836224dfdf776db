using UnityEngine;

/// <summary>
/// The view side of the symbol collection: the slot machine creates it from its prefab and
/// keeps it under its own transform, where symbol art that is not on the reels is parked.
/// </summary>
public class SymbolCollectionManager : MonoBehaviour
{
}
