/*
 * Holds the descriptive fields of one media item. AppModName falls back to SubType until a value
 * of its own is set.
 */
namespace LorbeRel.Model
{
    public class MMMedia : MMModel
    {
        public float Duration;
        public string FilePath;
        public string Name;
        public string Type;
        public string SubType;
        public string AppVersion;
        public bool RemovePrivacy;
        public string ThumbnailPath;
        public float Size;
        public string CheckSum;

        private string _appModName;
        public string AppModName
        {
            get
            {
                // Assigning null restores the fallback, so the getter returns SubType again.
                return _appModName ?? SubType;
            }
            set
            {
                _appModName = value;
            }
        }
        public string JsonData = "";
    }
}
