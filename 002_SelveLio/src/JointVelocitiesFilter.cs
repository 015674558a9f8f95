/*
 * Smooths the velocity vector (posVel) of every joint of each tracked body in a body frame with a
 * double exponential filter, keeping one history record per body and joint. UpdateFilter
 * initializes default parameters on first use, then for each tracked body FilterBodyJoints picks
 * jitter and deviation radii per joint, and FilterJoint blends the raw velocity with the stored
 * filtered value and trend, writing the prediction back in place. The history array is sized from
 * KinectManager's body and joint counts, so Reset needs KinectManager.Instance, and any Init or
 * Reset call discards all stored history.
 */
using System;
using UnityEngine;
using KinectLibs;

public class JointVelocitiesFilter
{
    public JointVelocitiesFilter()
    {
        init = false;
    }

    public void Init()
    {
        // Defaults: smoothing, correction and prediction 0.5, jitter radius 0.05, maximum
        // deviation radius 0.04.
        Init(0.5f, 0.5f, 0.5f, 0.05f, 0.04f);
    }

    public void Init(float smoothingValue, float correctionValue, float predictionValue, float jitterRadiusValue,
        float maxDeviationRadiusValue)
    {
        smoothParameters = new SmoothParameters();
        smoothParameters.smoothing = smoothingValue;
        smoothParameters.correction = correctionValue;
        smoothParameters.prediction = predictionValue;
        smoothParameters.jitterRadius = jitterRadiusValue;
        smoothParameters.maxDeviationRadius = maxDeviationRadiusValue;
        // FilterJoint divides by the jitter radius, so it is floored at 0.0001; a value of 0
        // becomes 0.0001.
        smoothParameters.jitterRadius = Math.Max(0.0001f, smoothParameters.jitterRadius);
        Reset();
        init = true;
    }

    public void Init(SmoothParameters smoothParameters)
    {
        this.smoothParameters = smoothParameters;
        Reset();
        init = true;
    }

    public void Reset()
    {
        KinectManager kinectManager = KinectManager.Instance;
        // A fresh array holds all-zero records with frameCount 0, so every joint restarts in the
        // first-frame branch of FilterJoint.
        history = new FilterDoubleExponentialData[kinectManager.GetBodyCount(), kinectManager.GetJointCount()];
    }

    public void UpdateFilter(ref BodyFrameData bodyFrame)
    {
        if (!init)
        {
            Init();
        }

        // Only the three blend factors are copied here; FilterBodyJoints sets both radii for each
        // joint before it is filtered.
        SmoothParameters tempSmoothingParams = new SmoothParameters();
        tempSmoothingParams.smoothing = smoothParameters.smoothing;
        tempSmoothingParams.correction = smoothParameters.correction;
        tempSmoothingParams.prediction = smoothParameters.prediction;

        int bodyCount = KinectManager.Instance.GetBodyCount();
        for (int i = 0; i < bodyCount; i++)
        {
            // Bodies that are not tracked are skipped, so their history keeps its last values
            // until tracking resumes.
            if (bodyFrame.bodyData[i].bIsTracked != 0)
            {
                FilterBodyJoints(ref bodyFrame.bodyData[i], i, ref tempSmoothingParams);
            }
        }
    }

    void FilterBodyJoints(ref BodyData bodyData, int bodyIndex, ref SmoothParameters tempSmoothingParams)
    {
        int jointCount = KinectManager.Instance.GetJointCount();
        for (int i = 0; i < jointCount; i++)
        {
            // untracked joints and the less reliable ones get wider jitter and deviation radii
            if ((bodyData.joint[i].trackingState != TrackingState.Tracked) ||
                (i == (int)KinectInterop.JointType.FootLeft) || (i == (int)KinectInterop.JointType.FootRight) || 
                (i == (int)KinectInterop.JointType.HandTipLeft) || (i == (int)KinectInterop.JointType.HandTipRight) || 
                (i == (int)KinectInterop.JointType.ThumbLeft) || (i == (int)KinectInterop.JointType.ThumbRight) || 
                (i == (int)KinectInterop.JointType.Head))
            {
                // Doubling gives a wider dead zone and tolerance, e.g. the defaults become jitter
                // 0.1 and deviation 0.08.
                tempSmoothingParams.jitterRadius = smoothParameters.jitterRadius * 2.0f;
                tempSmoothingParams.maxDeviationRadius = smoothParameters.maxDeviationRadius * 2.0f;
            }
            else
            {
                tempSmoothingParams.jitterRadius = smoothParameters.jitterRadius;
                tempSmoothingParams.maxDeviationRadius = smoothParameters.maxDeviationRadius;
            }

            bodyData.joint[i].posVel = FilterJoint(bodyData.joint[i].posVel, bodyIndex, i, ref tempSmoothingParams);
        }
    }

    Vector3 FilterJoint(Vector3 rawVelocity, int bodyIndex, int jointIndex, ref SmoothParameters smoothingParameters)
    {
        var filteredVelocity = history[bodyIndex, jointIndex].filteredVelocity;
        var trend = history[bodyIndex, jointIndex].trend;
        var previousRawVelocity = history[bodyIndex, jointIndex].rawVelocity;
        Vector3 diff;

        if (rawVelocity == Vector3.zero)
            history[bodyIndex, jointIndex].frameCount = 0;


        // First, calculate the initial trend.
        // First frame -set trend to 0.
        if (history[bodyIndex, jointIndex].frameCount == 0)
        {
            // Initialize: Assume no filtering and start point here.
            filteredVelocity = rawVelocity;
            trend = Vector3.zero;
        }
        else if (history[bodyIndex, jointIndex].frameCount == 1)
        {
            // First run.
            filteredVelocity = (rawVelocity + previousRawVelocity) * 0.5f;
            // Initial delta: difference from the previous filtered velocity.
            diff = filteredVelocity - history[bodyIndex, jointIndex].filteredVelocity;
            // Initial trend: delta adjusted by correction.
            trend = diff * smoothingParameters.correction +
                    trend * (1.0f - smoothingParameters.correction);
        }
        else
        {
            // Determine change (delta) in raw velocity.
            diff = rawVelocity - filteredVelocity;
            // diff measures how far the new raw velocity lies from last frame's filtered velocity.
            float diffMagnitude = Math.Abs(diff.magnitude);
            // If diff is less than jitter region, just smooth a bit.
            if (diffMagnitude <= smoothingParameters.jitterRadius)
            {
                // Inside the jitter radius the raw value is weighted by its relative distance:
                // radius 0.05 and distance 0.02 give 0.4 raw plus 0.6 previous filtered.
                filteredVelocity = rawVelocity * (diffMagnitude / smoothingParameters.jitterRadius) +
                                   filteredVelocity * (1.0f - diffMagnitude / smoothingParameters.jitterRadius);
            }
            else
            {
                filteredVelocity = rawVelocity;
            }

            // Now the double exponential smoothing formula:
            filteredVelocity = filteredVelocity * (1.0f - smoothingParameters.smoothing) +
                               (history[bodyIndex, jointIndex].filteredVelocity + trend) * smoothingParameters.smoothing;
            // The trend follows the change between this and the previous stored filtered velocity,
            // blended with the old trend by the correction factor.
            diff = filteredVelocity - history[bodyIndex, jointIndex].filteredVelocity;
            trend = diff * smoothingParameters.correction + trend * (1.0f - smoothingParameters.correction);
        }

        // The result is extrapolated along the trend: prediction 0.5, filtered (1,0,0) and trend
        // (0.2,0,0) give (1.1,0,0).
        Vector3 predictedVelocity = filteredVelocity + trend * smoothingParameters.prediction;

        diff = predictedVelocity - rawVelocity;
        float maxDeviationMagnitude = Mathf.Abs(diff.magnitude);

        // A prediction farther than the radius from the raw value is pulled back onto the radius:
        // radius 0.04 and distance 0.1 give 0.4 prediction plus 0.6 raw.
        if (maxDeviationMagnitude > smoothingParameters.maxDeviationRadius)
        {
            // trend at this point is unreliable --> we mix it with raw data
            predictedVelocity = predictedVelocity * (smoothingParameters.maxDeviationRadius / maxDeviationMagnitude) +
                                rawVelocity * (1.0f - smoothingParameters.maxDeviationRadius / maxDeviationMagnitude);
        }

        // Store values for next frame.
        history[bodyIndex, jointIndex].rawVelocity = rawVelocity;
        // The unpredicted, unclamped filtered value is stored, so prediction and clamping never
        // feed into the next frame's smoothing.
        history[bodyIndex, jointIndex].filteredVelocity = filteredVelocity;
        history[bodyIndex, jointIndex].trend = trend;
        // Only frameCount values 0 and 1 select special branches; any larger count uses the
        // general branch.
        history[bodyIndex, jointIndex].frameCount++;

        return predictedVelocity;
    }

    /// <summary>
    /// Indexed as [body, joint], matching the loop indices in UpdateFilter and FilterBodyJoints.
    /// </summary>
    private FilterDoubleExponentialData[,] history;
    private SmoothParameters smoothParameters;

    private bool init;

    /// <summary>
    /// Per-joint filter state carried from one frame to the next; a zero velocity in FilterJoint
    /// resets only frameCount.
    /// </summary>
    struct FilterDoubleExponentialData
    {
        public Vector3 rawVelocity;
        public Vector3 filteredVelocity;
        public Vector3 trend;
        public uint frameCount;
    }
}
