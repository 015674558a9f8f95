/*
 * Names the pages a factory can open, and opens web browser views and pages.
 */
using UnityEngine;

namespace LorbeRel
{
	public enum PageName
	{
		Sharing,
		PhotoEdit,
	}

	public interface IGlobalObjectFactory
	{
		GameObject DisplayWebBrowser(string url);
		void DisplayPages();
		GameObject DisplayPage(PageName pageName);
	}
}
