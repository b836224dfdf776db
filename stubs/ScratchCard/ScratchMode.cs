// Stand-in for the Scratch Card asset (ScratchCardAsset.Core.Data.ScratchMode): whether scratching erases or restores; src/ only names the namespaces.
namespace ScratchCardAsset.Core.Data
{
	public enum ScratchMode { Erase, Restore }
}
