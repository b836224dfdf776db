// Stand-in for Vectrosity (Vectrosity.VectorLine): the line type of the asset; src/ only names its namespace.
namespace Vectrosity
{
	public class VectorLine
	{
	}
}
