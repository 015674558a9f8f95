using UnityEngine;
using UnityEngine.UI;

using LorbeRel.Model;

namespace LorbeRel
{
	/// <summary>
	/// Popups are kept as a stack. AddPopup ignores an object already present, RemovePopup without
	/// arguments removes the last one, and RemoveAllPopups empties the stack. LayoutRemoved is
	/// get-only, so subscribe to it. According to its own summary, RemovePopupInfoObject called
	/// with the default empty name destroys the last popup object. The name parameters of
	/// LoadPopupInfoObject and DisplayProductInfo also default to empty.
	/// </summary>
	public interface IPopupInfoManager
	{
		LayoutPopupRemovedEvent LayoutRemoved { get; }

        /// <summary>
        /// Adds a new popUP to the array if the popUPObj does not exists already
        /// </summary>
        /// <param name="newPopup">The new popUP GameObject instance.</param>
        void AddPopup(GameObject newPopup);

		/// <summary>
		/// Remove the current popup on the stack - 1 from the last index
		/// </summary>
		void RemovePopup();

		/// <summary>
		/// Remove the selected popup on the stack
		/// </summary>
		/// <param name="popupObject">The selected popUP GameObject instance.</param>
		void RemovePopup (GameObject popupObject);

		/// <summary>
		/// Remove all popups on the stack
		/// </summary>
		void RemoveAllPopups ();

		/// <summary>
		/// Shows only one product with the specific name passed with layoutInfo in popup view
		/// </summary>
		/// <param name="layoutInfo">Layout info.</param>
		void ShowLayoutPopup (MMLayoutInfo layoutInfo);

		/// <summary>
		/// Shows only one product with the specific name passed with layoutInfo in popup view
		/// </summary>
		/// <param name="layoutInfo">Layout info.</param>
		void ShowLayoutPopuPNew(MMLayoutInfo layoutInfo , string DisplayName);

		/// <summary>
		/// Checks whether popupInfoObj is existed or not
		/// </summary>
		/// <returns><c>true</c>if instance exists, <c>false</c> otherwise.</returns>
		bool IsPopupInfoObjExist { get; set; }
        
		/// <summary>
		/// Gets and Sets current product info
		/// </summary>
		/// <value>The current product.</value>
		MMLayoutInfo CurrentProduct { get; set; }

		/// <summary>
		/// Load the module asset to memory and Instantiate include change its parent to current
		/// </summary>
		/// <param name="popupObjCategory">Popup object category name for ModAssetManager.</param>
		/// <param name="popupAssetName">Popup asset name.</param>
		void LoadPopupInfoObject(string popupObjCategory, string popupAssetName = "");

		/// <summary>
		/// Shows product info.
		/// </summary>
		/// <param name="product">Product info.</param>
		/// <param name="popupAssetName">Popup asset name provided in ms dashboard.</param>
		/// <param name="popupName">Populate Popup name which will be shown to User on <code>productField</code>Text field</param>
		void DisplayProductInfo(MMLayoutInfo product, string popupAssetName, string popupName = "");

		/// <summary>
		/// Hide product info.
		/// </summary>
		/// <param name="popupObjName">Popup object name. If not provided, the last popupObj will be destroyed.</param>
		void RemovePopupInfoObject(string popupObjName = "");

		/// <summary>
		/// Builds a canvas and its scaler settings in a single call and returns a Transform.
		/// </summary>
		Transform CreateCanvas(string name, Transform parent, RenderMode renderMode, Camera camera, int sortingOrder, CanvasScaler.ScaleMode scaleMode, CanvasScaler.ScreenMatchMode screenMatchMode, Vector2 referenceResolution);
	}
}
