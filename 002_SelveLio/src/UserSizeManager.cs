/*
 * Keeps one user's skeleton measurements and a per-index running minimum of body ratios, and
 * tracks the AvatarBodyScaler components in use. Sizes are stored divided by the factors passed to
 * saveScaledSkeletonSize and returned multiplied by those passed to loadSkeletonSize. Loading with
 * the same factors therefore gives back the saved values. Ratios accumulate through
 * InsertBodyScaleAndGetMinimium until the user id changes or ResetBodyScaleMeasurement runs.
 * Instance is set in Awake, so the last one to wake is the one returned.
 */
using LorbeRel;

using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UserSizeManager : MonoBehaviour, IUserSizeManager
{
    private static UserSizeManager instance;

    private SkeletonSize currentSkeletonSize;
    private long currentUserId;

    public bool isEnabled = true;

    public List<AvatarBodyScaler> BodyScalers = new List<AvatarBodyScaler>();

    public static UserSizeManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Compares with the id from the last save; after Clear, that id is 0.
    /// </summary>
    public bool isSameUser(long userId)
    {
        return currentUserId == userId;
    }

    public void saveScaledSkeletonSize(
        long userId
        , SkeletonSize size
        , float bodyScale = 1, float bodywidthScale = 1
        , float armScale = 1, float legScale = 1
        )
    {
        if (!isEnabled) return;

        this.currentUserId = userId;
        // Works on a clone so the caller's object isn't altered; for example, a bodyHeight of 1.8
        // saved with bodyScale 1.2 is stored as 1.5.
        this.currentSkeletonSize = size.Clone();
        this.currentSkeletonSize.bodyHeight /= bodyScale;
        this.currentSkeletonSize.bodyWidth /= bodywidthScale;
        this.currentSkeletonSize.leftLowerArmLength /= armScale;
        this.currentSkeletonSize.leftUpperArmLength /= armScale;
        this.currentSkeletonSize.rightLowerArmLength /= armScale;
        this.currentSkeletonSize.rightUpperArmLength /= armScale;
        this.currentSkeletonSize.leftLowerLegLength /= legScale;
        this.currentSkeletonSize.leftUpperLegLength /= legScale;
        this.currentSkeletonSize.rightLowerLegLength /= legScale;
        this.currentSkeletonSize.rightUpperLegLength /= legScale;
    }
    private void saveActualSkeletonSize(
        long userId
        , SkeletonSize size
        )
    {
        if (!isEnabled) return;

        this.currentUserId = userId;
        // Keeps the caller's object itself, not a clone.
        this.currentSkeletonSize = size;
    }

    public SkeletonSize loadSkeletonSize(
        float bodyScale = 1, float bodywidthScale = 1
        , float armScale = 1, float legScale = 1
        )
    {
        // Needs a stored size, since after Clear the field is null. Loading the stored 1.5 with
        // bodyScale 1.2 gives 1.8 again.
        SkeletonSize result = currentSkeletonSize.Clone();
        result.bodyHeight = result.bodyHeight * bodyScale;
        result.bodyWidth = result.bodyWidth * bodywidthScale;
        result.leftLowerArmLength = result.leftLowerArmLength * armScale;
        result.leftUpperArmLength = result.leftUpperArmLength * armScale;
        result.rightLowerArmLength = result.rightLowerArmLength * armScale;
        result.rightUpperArmLength = result.rightUpperArmLength * armScale;
        result.leftLowerLegLength = result.leftLowerLegLength * legScale;
        result.leftUpperLegLength = result.leftUpperLegLength * legScale;
        result.rightLowerLegLength = result.rightLowerLegLength * legScale;
        result.rightUpperLegLength = result.rightUpperLegLength * legScale;
        return result;
    }

    public void Clear()
    {
        this.currentUserId = 0;
        this.currentSkeletonSize = null;
    }

    #region Body Scale Measurement

    private List<float> _currentBodyRatio = new List<float>();
    private long _currentBodyScaleUserId = 0;
    /// <summary>
    /// Public counter compared against MaxBodyScaleMeasurement (50) in MeasureAvailable;
    /// ResetBodyScaleMeasurement sets it back to 0.
    /// </summary>
    public int BodyScaleMeasurementCount = 0;
    private int MaxBodyScaleMeasurement = 50;

    /// <summary>
    /// 當前偵測結果的id，
    /// </summary>
    public long CurrentBodyScaleUserId
    {
        get
        {
            return _currentBodyScaleUserId;
        }
        set
        {
            _currentBodyScaleUserId = value;
        }
    }
    /// <summary>
    /// 當前偵測結果的List，
    /// </summary>
    public List<float> CurrentBodyRatio
    {
        get
        {
            return _currentBodyRatio;
        }
    }
    /// <summary>
    /// 新增當前偵測結果
    /// </summary>
    /// <param name="value"></param>
    public void AddCurrentBodyRatio(float value)
    {
        CurrentBodyRatio.Add(value);
    }

    public void AddBodyScaler(AvatarBodyScaler scaler)
    {
        // Adding the same scaler twice still leaves only one entry.
        if (!BodyScalers.Contains(scaler))
        {
            BodyScalers.Add(scaler);
        }
    }

    public void RemoveBodyScaler(AvatarBodyScaler scaler)
    {
        if (BodyScalers.Contains(scaler))
        {
            BodyScalers.Remove(scaler);
        }
    }

    public bool HasBodyScalers()
    {
        return BodyScalers.Count != 0;
    }

    public bool HasBlendShapes()
    {
        if (!HasBodyScalers())
        {
            return false;
        }

        return BodyScalers.Any(shape => shape.HasBlendShape);
    }

    public bool MeasureAvailable(long userId)
    {
        // A different user can always be measured; the same user only while fewer than 50
        // measurements are counted.
        return CurrentBodyScaleUserId != userId
            || BodyScaleMeasurementCount < this.MaxBodyScaleMeasurement;
    }

    public bool BodyScaleMeasurementExist()
    {
        return CurrentBodyRatio.Count != 0;
    }

    public bool BodyScaleInstructionRequired()
    {
        // True when blend shapes exist and a user id is set but no ratios have been recorded yet.
        return HasBlendShapes()
            && CurrentBodyRatio.Count == 0
            && CurrentBodyScaleUserId != 0;
    }

    /// <summary>
    /// 依順序計算身型比與UserSizeManager當前的bodyScaleMeasurementRecord數字大小的最小值並存回bodyScaleMeasurementRecord
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="bodyRatio"></param>
    /// <returns></returns>
    public List<float> InsertBodyScaleAndGetMinimium(long userId, List<float> bodyRatio)
    {
        // Null input changes nothing, not even the current user id.
        if (bodyRatio == null)
        {
            return CurrentBodyRatio;
        }

        // A new user id discards the previous user's ratios and count.
        if (CurrentBodyScaleUserId != userId)
        {
            ResetBodyScaleMeasurement();
        }
        CurrentBodyScaleUserId = userId;

        //集合前次測量和這次測量的結果，紀錄兩次測量結果較小的數字
        for (int i = 0; i < bodyRatio.Count; i++)
        {
            // Pads the list with zeros so it is at least as long as the new measurement.
            while (CurrentBodyRatio.Count <= i)
            {
                AddCurrentBodyRatio(0);
            }

            // Zero counts as missing on either side: current [0.9, 0, 1.1] with new [0.95, 0.8, 0,
            // 1.0] gives [0.9, 0.8, 1.1, 1.0].
            CurrentBodyRatio[i] = CurrentBodyRatio[i] == 0 ? bodyRatio[i] : (bodyRatio[i] == 0) ? CurrentBodyRatio[i] : Mathf.Min(CurrentBodyRatio[i], bodyRatio[i]);
        }
        // Returns the live list, so later inserts show up through it.
        return CurrentBodyRatio;
    }

    public void ResetBodyScaleMeasurement()
    {
        BodyScaleMeasurementCount = 0;
        CurrentBodyRatio.Clear();
    }

    #endregion
}
