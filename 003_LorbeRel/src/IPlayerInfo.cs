/*
 * Two property-only contracts with no behaviour. IPlayerInfo holds one tracked player's indices,
 * pose and bound GameObject, plus the positions, offsets and initial transform used to place it.
 * IPosSmoothing holds the smoothing rates, factors and flags applied to that movement.
 */
using UnityEngine;


namespace LorbeRel
{
    public interface IPlayerInfo
    {
        /// <summary>
        /// Read-only, unlike index and PlayerIndex, which can also be set.
        /// </summary>
        int num { get; }
        int PlayerIndex { get; set; }
        int index { get; set; }
        ExpressionGesture pose { get; set; }
        GameObject _gObject { get; set; }
        Vector3 center { get; set; }
        Vector3 cameraCenter { get; set; }
        Vector2 quadCenter { get; set; }
        Vector3 quadOffset { get; set; }
        Vector3 dwPosCoef { get; set; }
        Vector3 lastPos { get; set; }
        Vector3 newPos { get; set; }
        Vector3 ofsPos { get; set; }
        bool bPrevTracked { get; set; }
        Vector3 prevPos { get; set; }
        Vector3 initialPos { get; set; }
        Quaternion initialRot { get; set; }
        Vector3 initialScale { get; set; }
        float fUseZOfsLevel { get; set; }
    }

    public interface IPosSmoothing
    {
        int PositionSmoothing { get; set; }
        bool CompensateOverlay { get; set; }
        float NetworkLerpFactor { get; set; }

        int posSmoothRate { get; set; }
        bool initialPosSaved { get; set; }
        float moveForce { get; set; }

        int distSmoothRate { get; set; }
    }





}
