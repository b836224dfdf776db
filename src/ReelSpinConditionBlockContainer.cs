using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Container for different slots condition blocks - can contain nested containers. Used for nested OR, AND conditions.
/// </summary>
public class ReelSpinConditionBlockContainer : MonoBehaviour 
{
	public ReelSpinConditionBlock[] _conditionBlocks;
	public ReelSpinConditionBlockContainer[] _additionalContainers;
	/// <summary>
	/// Gets all blocks including nested ones.
	/// </summary>
	/// <returns>The all blocks.</returns>
	public ReelSpinConditionBlock[] GetAllBlocks()
	{
		// Nested containers' blocks come before this container's own blocks in the result.
		var list = new List<ReelSpinConditionBlock>();
		// Recursion has no cycle guard, so a container that reaches itself through nested
		// containers overflows the stack; either array being null throws.
		for (var i = 0; i < _additionalContainers.Length; i++)
		{
			list.AddRange(_additionalContainers[i].GetAllBlocks());
		}
		
		list.AddRange(_conditionBlocks);

		return list.ToArray();
	}
}
