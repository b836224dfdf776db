/// <summary>
/// A cell of the board: the reel (column) and the visible position on it (row, top is 0).
/// Two positions are equal when both numbers match.
/// </summary>
public class SymbolPosition
{
	/// <summary>
	/// Rows per reel reserved in the unique board number; no reel shows this many symbols.
	/// </summary>
	private const int MAX_ROWS = 100;

	public int _reel;
	public int _position;

	public SymbolPosition()
	{
	}

	public SymbolPosition(int reel, int position)
	{
		_reel = reel;
		_position = position;
	}

	/// <summary>
	/// One number per board cell, usable as a dictionary key: reel 2, row 1 gives 201.
	/// </summary>
	public static int GetUniqueIntBoardPosition(int reel, int position)
	{
		return reel * MAX_ROWS + position;
	}

	public int GetUniqueIntBoardPosition()
	{
		return GetUniqueIntBoardPosition(_reel, _position);
	}

	public override bool Equals(object obj)
	{
		SymbolPosition other = obj as SymbolPosition;
		return other != null && other._reel == _reel && other._position == _position;
	}

	public override int GetHashCode()
	{
		return GetUniqueIntBoardPosition();
	}

	public override string ToString()
	{
		return "(" + _reel + "," + _position + ")";
	}
}
