namespace LorbeRel
{
	public enum NavigateCommand
	{
		/// <summary>
		/// NONE = 0 is the default of an unset NavigateCommand.
		/// </summary>
		NONE,
		App,
		Layout,
		Web,
		WebBrowser,
		Wayfinding
	}
}
