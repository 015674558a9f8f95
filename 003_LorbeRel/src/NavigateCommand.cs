namespace LorbeRel
{
	public enum NavigateCommand
	{
		/// <summary>
		/// Null = 0 is the default of an unset NavigateCommand.
		/// </summary>
		Null,
		GotoApp,
		Goto,
		GotoWeb,
		Web,
		GotoWayfinding
	}
}
