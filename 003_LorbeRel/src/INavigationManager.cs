/*
 * Navigates by link, optionally with an id, and exposes any parameters as a string dictionary; it
 * also opens layouts and removes selected mods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LorbeRel
{
	public interface INavigationManager
	{
		void Navigate(string link);
		void Navigate(string link, string id);

		bool HasParameter { get; }

		Dictionary<string, string> NavigationParameters { get; }

		void RemoveSelectedMod (string ModName);

		void GotoLayout(string Id);
	}
}
