using LorbeRel.Model;

namespace Assets.Scripts.MagicMirrorExtend
{
    /// <summary>
    /// Json/SpecialConfig.json: a schedule that, when present, replaces every schedule of the
    /// device file.
    /// </summary>
    public class SpecialConfig
    {
        public MMPlaylistSchedule playlistSchedule;
    }
}
