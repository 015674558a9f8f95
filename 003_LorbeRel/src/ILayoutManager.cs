/*
 * Loads layout descriptions from a link, optionally with an asset path, and keeps them as a list
 * with a settable current entry. Entries can be looked up by id, by template name or by icon. A
 * layout is shown either as a popup, which returns its info, or in the scene, which returns a game
 * object, and is hidden by id.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using LorbeRel.Model;

namespace LorbeRel
{
	public interface ILayoutManager
	{
		bool HasLayoutInfoData { get; }
		bool HasLayoutShowing {get; }
		string LayoutInfoId { get; set; }
		List<MMLayoutInfo> LayoutInfos { get; }
		MMLayoutInfo CurrentLayoutInfo { get; set; }

		List<MMLayoutInfo> LoadLayoutInfos(string link);
		List<MMLayoutInfo> LoadLayoutInfos(string link, string layoutAssetPath);

		MMLayoutInfo GetLayoutInfoById(string id);

		List<MMLayoutInfo> GetLayoutInfoWithIcon();

		void ClearLayoutInfo();

		/// <summary>
		/// Marked obsolete; its attribute says it behaves the same as ShowLayoutAsPopUp.
		/// </summary>
		[Obsolete("Same as ShowLayoutAsPopUp")]
		MMLayoutInfo ShowLayout(string id);

		MMLayoutInfo ShowLayoutAsPopUpByName(string name);

		MMLayoutInfo ShowLayoutAsPopUp(string id);

		MMLayoutInfo ShowLayoutAsPopUpNew(string id, string DisplayName);

		GameObject ShowLayoutInSceneByName(string name);

		GameObject ShowLayoutInScene(string id);

		string GetLayoutIdByTemplateName(string name);

		string GetLayoutIdByTemplateKeyName(string templateName, string KeyName);

		void HideLayout(string id = "");
	}
}
