namespace LorbeRel.DSLR
{
    /// <summary>
    /// The DSLR settings kept in Json/DSLRSetting.json: the camera mode and the exposure used for
    /// live view and for shots.
    /// </summary>
    public class DSLRSetting
    {
        public CameraMode CameraMode;
        public LiveViewSetting LiveViewSetting;
        public CaptureSetting CaptureSetting;
    }
}
