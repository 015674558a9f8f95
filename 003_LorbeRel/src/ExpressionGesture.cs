namespace LorbeRel
{
	/// <summary>
	/// The expression gesture a player holds (IPlayerInfo.pose). The code names none of its values.
	/// </summary>
	public enum ExpressionGesture
	{
	}
}
