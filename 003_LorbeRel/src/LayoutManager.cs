/*
 * Keeps the list of layout records loaded from a SQLite database or a CSV file, tracks which one
 * is current, and hands it to the popup manager or the asset manager for display. Every show call
 * goes through the LayoutInfoId setter, which looks up CurrentLayoutInfo by id in the loaded list,
 * so LoadLayoutInfos must run before any show or lookup call. Setting the id to an empty string,
 * when it was not already empty, resolves CurrentLayoutInfo to null. Hiding and popup removal use
 * this to mark that nothing is showing.
 */
using LorbeRel.Model;
using SQLite4Unity3d;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


namespace LorbeRel
{
    public class LayoutManager : ManagerBehaviour<LayoutManager>, ILayoutManager
    {
        #region Private Methods
        /// <summary>
        /// Assigns the static instance directly rather than through the Instance setter, so an
        /// existing instance is replaced without its object being destroyed.
        /// </summary>
        protected override void Awake()
        {
            _instance = this;
        }

        private string _layoutInfoId;

        private List<MMLayoutInfo> _layoutInfos = new List<MMLayoutInfo>();

        public MMLayoutInfo _currentLayoutInfo;
        #endregion //Private Methods

        #region Properties

        public List<MMLayoutInfo> LayoutInfos
        {
            get { return _layoutInfos; }
        }
        public bool HasLayoutInfoData
        {
            get { return LayoutInfos.Count != 0; }
        }
        public bool HasLayoutShowing
        {
            get { return CurrentLayoutInfo != null; }
        }
        public string LayoutInfoId
        {
            get { return _layoutInfoId; }
            set
            {
                // Only a changed id triggers the lookup. An id that is not in the list, or an
                // empty one, makes CurrentLayoutInfo null.
                if (_layoutInfoId != value)
                {
                    _layoutInfoId = value;
                    CurrentLayoutInfo = GetLayoutInfoById(_layoutInfoId);
                }
            }
        }
        public MMLayoutInfo CurrentLayoutInfo
        {
            get { return _currentLayoutInfo; }
            set { _currentLayoutInfo = value; }
        }
        #endregion //Properties

        private void Start()
        {
            // Listens to the popup manager so that a popup closed outside this class also clears
            // the current id, but only when the removed id matches it.
            DorvaRoInterop.Instance.PopupInfoManager.LayoutRemoved.AddListener(PopupLayoutIsRemoved);
        }


        private void PopupLayoutIsRemoved(string id)
        {
            if (LayoutInfoId == id)
            {
                LayoutInfoId = "";
            }
        }

        public List<MMLayoutInfo> LoadLayoutInfos(string link)
        {
            return LoadLayoutInfos(link, MMApplication.Instance.MediaAssetPath);
        }

        public List<MMLayoutInfo> LoadLayoutInfos(string link, string layoutAssetPath)
        {
            // Clearing first empties the list and resets the id, so showing the same id after a
            // reload still performs a fresh lookup.
            ClearLayoutInfo();
            // Paths whose type is DB load from SQLite; every other type, including unrecognised
            // ones, is read as CSV.
            switch (link.GetPathType())
            {
                case ExtensionType.DB:
                    _layoutInfos = LoadLayoutFromDB(link);
                    break;
                default:
                    _layoutInfos = LoadLayoutFromCSV(link);
                    break;
            }
            // Every loaded record gets the same asset path; the one-argument overload supplies the
            // application's media asset path.
            LayoutInfos.ForEach(info => info.LayoutAssetPath = layoutAssetPath);
            return LayoutInfos;
        }

        private List<MMLayoutInfo> LoadLayoutFromCSV(string link)
        {
            return CSVReader.ReadPath<MMLayoutInfo>(link);
        }

        private List<MMLayoutInfo> LoadLayoutFromDB(string link)
        {
            // A missing database file yields an empty list instead of being created by the Create
            // open flag below.
            if (!File.Exists(link))
            {
                return new List<MMLayoutInfo>();
            }
            List<MMLayoutInfo> layoutInfos = new List<MMLayoutInfo>();
            using (var db = new SQLiteConnection(link, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false))
            {
                layoutInfos = db.FindAll<MMLayoutInfo>("LayoutInfo");
            }
            return layoutInfos;
        }

        public MMLayoutInfo GetLayoutInfoById(string id)
        {
            // An empty id returns null without scanning the list; when ids repeat, the first
            // record in load order wins.
            if (id.IsNullOrEmpty())
            {
                return null;
            }
            return LayoutInfos.FirstOrDefault(info => info.Id == id);
        }

        public List<MMLayoutInfo> GetLayoutInfoWithIcon()
        {
            // Keeps, in list order, the records that evaluate true and have a non-empty IconPath.
            return LayoutInfos.FindAll(info => info && !info.IconPath.IsNullOrEmpty());
        }

        public void ClearLayoutInfo()
        {
            _layoutInfos.Clear();
            // Writes the id field directly, so CurrentLayoutInfo keeps its value here.
            _layoutInfoId = "";
        }

        public void HideLayout(string id = "")
        {
            // With no id, whatever is current is hidden; with an id, the layout is hidden only if
            // that id is current, so closing a stale id leaves a newer layout showing.
            if (id.IsNullOrEmpty())
            {
                LayoutInfoId = "";
            }
            else
            {
                if (LayoutInfoId == id)
                {
                    LayoutInfoId = "";
                }
            }
        }



        #region PopUp
        [System.Obsolete("Same as ShowLayoutAsPopUp")]
        public MMLayoutInfo ShowLayout(string id)
        {
            MMLayoutInfo result = ShowLayoutAsPopUp(id);
            ServerLogManager.Instance.CreateClickLog(Database.MMLog.ActionNames.ShowLayout, "Template: " + result.Template);
            return result;
        }
        public MMLayoutInfo ShowLayoutAsPopUpByName(string name)
        {
            // A template name with no match gives an empty id, which leaves CurrentLayoutInfo null
            // and logs an error instead of showing anything.
            return ShowLayoutAsPopUp(GetLayoutIdByTemplateName(name));
        }
        public MMLayoutInfo ShowLayoutAsPopUp(string id)
        {
            LayoutInfoId = id;
            DisplayLayoutAsPopup();

            return CurrentLayoutInfo;
        }
        public MMLayoutInfo ShowLayoutAsPopUpNew(string id, string DisplayName)
        {
            LayoutInfoId = id;
            DisplayLayoutAsPopupNew(DisplayName);

            return CurrentLayoutInfo;
        }
        #endregion //PopUp
        #region Show In Scene
        public GameObject ShowLayoutInSceneByName(string name)
        {
            return ShowLayoutInScene(GetLayoutIdByTemplateName(name));
        }
        public GameObject ShowLayoutInScene(string id)
        {
            LayoutInfoId = id;
            return DisplayLayoutInScene();
        }
        #endregion //Show In Scene
        public string GetLayoutIdByTemplateName(string name)
        {
            // The template comparison ignores case and the first match wins; for example, "quiz"
            // finds a record whose Template is "Quiz".
            MMLayoutInfo info = LayoutInfos.FirstOrDefault(layout => layout.Template.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (!info)
            {
                return "";
            }
            return info.Id;
        }
        public string GetLayoutIdByTemplateKeyName(string templateName, string keyName)
        {
            MMLayoutInfo info = LayoutInfos.FirstOrDefault(layout => layout.Template.Equals(templateName, StringComparison.OrdinalIgnoreCase) && layout.KeyName.Equals(keyName, StringComparison.OrdinalIgnoreCase));
            if (!info)
            {
                return "";
            }
            return info.Id;
        }
        #region Displaying 
        private void DisplayLayoutAsPopup()
        {
            // With no resolved record the popup manager is not called, and the error names the id
            // that failed.
            if (!CurrentLayoutInfo)
            {
                Debug.LogError("LayoutId: " + LayoutInfoId + " (No Layout Info)");
                return;
            }

            DorvaRoInterop.Instance.PopupInfoManager.ShowLayoutPopup(CurrentLayoutInfo);
        }

        private void DisplayLayoutAsPopupNew(string DisplayName)
        {
            if (!CurrentLayoutInfo)
            {
                Debug.LogError("LayoutId: " + LayoutInfoId + " (No Layout Info)");
                return;
            }


            DorvaRoInterop.Instance.PopupInfoManager.ShowLayoutPopuPNew(CurrentLayoutInfo, DisplayName);
        }
        private GameObject DisplayLayoutInScene()
        {
            return DorvaRoInterop.Instance.ModAssetManager
                .GetAsset(CurrentLayoutInfo.Template, CurrentLayoutInfo.Template);
        }
        #endregion //Displaying 
    }
}
