/// <summary>
/// 顔トラッキングの条件を保持するクラス
/// </summary>
public class FaceTrackingCondition
{
    public bool IsTracking;  //トラッキング状態か。
    /// <summary>
    /// Time of the last tracking.
    /// </summary>
    public float LastTrackingTime;  //トラッキングの最終時間
}
