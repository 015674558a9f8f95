/*
 * Cuts circular regions out of SensorData's alphaBodyTexture using Kinect joints mapped to
 * color-image pixels. ApplyBodyMask is the entry point: once both the Kinect and
 * background-removal managers are ready, it turns each selected user's joints into pixel
 * coordinates and hands them to ApplyHeadMask. ApplyHeadMask sets the mask material's center and
 * radius and runs it over the texture. ApplyFeetMask uses the same material and texture, placing
 * one or two circles past the feet according to their 3D heights and depths. Each pass edits
 * alphaBodyTexture in place, so passes for several users build on one another.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using LorbeRel;
using KinectLibs;

public class BackgroundRemoval
{
    /// <summary>
    /// Needs Neck and SpineShoulder both at positive x and y, or the texture is left as it is.
    /// Their pixel distance scales the circle, so the circle follows the user's size in the image.
    /// </summary>
    private static void ApplyHeadMask(SensorData sensorData, List<Vector2> bodyJoints)
    {
        if (bodyJoints[(int)JointId.Neck].x > 0 && bodyJoints[(int)JointId.Neck].y > 0 &&
        bodyJoints[(int)JointId.SpineShoulder].x > 0 && bodyJoints[(int)JointId.SpineShoulder].y > 0)
        {
            float dist = Mathf.Sqrt(Mathf.Pow(bodyJoints[(int)JointId.Neck].x - bodyJoints[(int)JointId.SpineShoulder].x, 2) +
                                            Mathf.Pow(bodyJoints[(int)JointId.Neck].y - bodyJoints[(int)JointId.SpineShoulder].y, 2));
            // Example: neck (400, 300) and spine shoulder (400, 240) give dist 60, center (396.25,
            // 280) and radius 30. The last two components of the center are zero.
            Vector4 center = new Vector4(bodyJoints[(int)JointId.Neck].x - dist / 16, bodyJoints[(int)JointId.Neck].y - dist / 3, 0, 0);
            float radius = dist * 0.5f;
            sensorData.bodyMaskMaterial.SetVector("_MaskCenter", center);
            sensorData.bodyMaskMaterial.SetFloat("_MaskRadius", radius);
            // The material pass writes into a same-sized temporary texture and the second Blit
            // copies the result back, so alphaBodyTexture is both input and output.
            RenderTexture rendertex = RenderTexture.GetTemporary(sensorData.alphaBodyTexture.width, sensorData.alphaBodyTexture.height, 0);
            Graphics.Blit(sensorData.alphaBodyTexture, rendertex, sensorData.bodyMaskMaterial);
            Graphics.Blit(rendertex, sensorData.alphaBodyTexture);
            RenderTexture.ReleaseTemporary(rendertex);
        }
    }

    /// <summary>
    /// Takes bodyJoints in the pixel layout built by ApplyBodyMask and the sensor's 3D joints for
    /// userID to pick which foot gets a circle. Each circle's radius is the neck-to-spine-shoulder
    /// pixel distance.
    /// </summary>
    private static void ApplyFeetMask(SensorData sensorData, KinectManager kinectManager, List<Vector2> bodyJoints, long userID)
    {
        float dist = Vector2.Distance(bodyJoints[(int)JointId.Neck], bodyJoints[(int)JointId.SpineShoulder]);
        Vector2 kneeLeftVec = bodyJoints[(int)JointId.KneeLeft];
        Vector2 footLeftVec2 = bodyJoints[(int)JointId.FootLeft];
        Vector2 footTipLeftVec = bodyJoints[(int)JointId.FootTipLeft];
        Vector2 kneeRightVec = bodyJoints[(int)JointId.KneeRight];
        Vector2 footRightVec = bodyJoints[(int)JointId.FootRight];
        Vector2 footTipRightVec = bodyJoints[(int)JointId.FootTipRight];
        Vector2 unitvecLeft = Measurement.GetUnitVector(kneeLeftVec, footLeftVec2);
        Vector2 unitvecRight = Measurement.GetUnitVector(kneeRightVec, footRightVec);
        // Each center is pushed from the foot by one neck-spine distance along the knee-foot unit
        // vector.
        Vector4 leftCenter = footLeftVec2 + unitvecLeft * dist;
        Vector4 rightCenter = footRightVec + unitvecRight * dist;
        Vector3 vecNeck = kinectManager.GetJointPosition(userID, (int)JointId.Neck);
        Vector3 vecSpine = kinectManager.GetJointPosition(userID, (int)JointId.SpineShoulder);
        Vector3 footLeftVec3 = kinectManager.GetJointPosition(userID, (int)JointId.FootLeft);
        Vector3 footTipLeftVec3 = kinectManager.GetJointPosition(userID, (int)JointId.FootTipLeft);
        Vector3 footRightVec3 = kinectManager.GetJointPosition(userID, (int)JointId.FootRight);
        Vector3 footTipRightVec3 = kinectManager.GetJointPosition(userID, (int)JointId.FootTipRight);
        float distNSUnit = Vector3.Distance(vecNeck, vecSpine);
        // The thresholds scale with body size: with a 3D neck-spine distance of 0.2, feet count as
        // level under about 0.067 of height difference and as far apart in depth beyond 0.4.
        float threshold = distNSUnit / 3;
        float heightDiff = footLeftVec3.y - footRightVec3.y;
        float tipHeightDiff = footTipLeftVec3.y - footTipRightVec3.y;
        float depthDiff = footLeftVec3.z - footRightVec3.z;
        RenderTexture rendertexFF = RenderTexture.GetTemporary(sensorData.alphaBodyTexture.width, sensorData.alphaBodyTexture.height, 0);

        // Both circles are drawn when the ankles or the tips are level, or when heights differ but
        // depths differ a lot. With the 0.2 distance, heightDiff 0.15, tipHeightDiff 0.15 and
        // depthDiff 0.1 fail every test and reach the else branch.
        if (Mathf.Abs(heightDiff) < threshold || Mathf.Abs(tipHeightDiff) < threshold || (Mathf.Abs(heightDiff) > threshold && Mathf.Abs(depthDiff) > distNSUnit * 2) || (Mathf.Abs(tipHeightDiff) > threshold && Mathf.Abs(depthDiff) > distNSUnit * 2))
        {
            sensorData.bodyMaskMaterial.SetVector("_MaskCenter", leftCenter);
            sensorData.bodyMaskMaterial.SetFloat("_MaskRadius", dist);
            Graphics.Blit(sensorData.alphaBodyTexture, rendertexFF, sensorData.bodyMaskMaterial);
            Graphics.Blit(rendertexFF, sensorData.alphaBodyTexture);

            sensorData.bodyMaskMaterial.SetVector("_MaskCenter", rightCenter);
            sensorData.bodyMaskMaterial.SetFloat("_MaskRadius", dist);
            Graphics.Blit(sensorData.alphaBodyTexture, rendertexFF, sensorData.bodyMaskMaterial);
            Graphics.Blit(rendertexFF, sensorData.alphaBodyTexture);
        }
        else
        {
            TrackingState footLeftTrackingState = kinectManager.GetJointTrackingState(userID, (int)JointId.FootLeft);
            TrackingState footRightTrackingState = kinectManager.GetJointTrackingState(userID, (int)JointId.FootRight);
            // A positive heightDiff means the left foot is higher; only the right circle is drawn
            // then, provided the left foot is tracked. The mirror case draws only the left;
            // anything else draws both.
            if (heightDiff > 0 && footLeftTrackingState != TrackingState.NotTracked)
            {
                sensorData.bodyMaskMaterial.SetVector("_MaskCenter", rightCenter);
                sensorData.bodyMaskMaterial.SetFloat("_MaskRadius", dist);
                Graphics.Blit(sensorData.alphaBodyTexture, rendertexFF, sensorData.bodyMaskMaterial);
                Graphics.Blit(rendertexFF, sensorData.alphaBodyTexture);
            }
            else if (heightDiff < 0 && footRightTrackingState != TrackingState.NotTracked)
            {
                sensorData.bodyMaskMaterial.SetVector("_MaskCenter", leftCenter);
                sensorData.bodyMaskMaterial.SetFloat("_MaskRadius", dist);
                Graphics.Blit(sensorData.alphaBodyTexture, rendertexFF, sensorData.bodyMaskMaterial);
                Graphics.Blit(rendertexFF, sensorData.alphaBodyTexture);
            }
            else
            {
                sensorData.bodyMaskMaterial.SetVector("_MaskCenter", leftCenter);
                sensorData.bodyMaskMaterial.SetFloat("_MaskRadius", dist);
                Graphics.Blit(sensorData.alphaBodyTexture, rendertexFF, sensorData.bodyMaskMaterial);
                Graphics.Blit(rendertexFF, sensorData.alphaBodyTexture);

                sensorData.bodyMaskMaterial.SetVector("_MaskCenter", rightCenter);
                sensorData.bodyMaskMaterial.SetFloat("_MaskRadius", dist);
                Graphics.Blit(sensorData.alphaBodyTexture, rendertexFF, sensorData.bodyMaskMaterial);
                Graphics.Blit(rendertexFF, sensorData.alphaBodyTexture);
            }
        }
        RenderTexture.ReleaseTemporary(rendertexFF);
    }

    public static void ApplyBodyMask(SensorData sensorData)
    {
        KinectManager kinectManager = KinectManager.Instance;
        BackgroundRemovalManager backgroundRemovalManager = BackgroundRemovalManager.Instance;
        if (kinectManager && kinectManager.IsInitialized() && kinectManager.IsUserDetected() &&
        backgroundRemovalManager && backgroundRemovalManager.IsBackgroundRemovalInitialized())
        {
            // Walks user indices 0 to 5 when PlayerIndex is -1; otherwise the first pass handles
            // that player and the check at the end leaves the loop.
            for (int i = 0; i < 6; i++)
            {
                long userId = backgroundRemovalManager.PlayerIndex == -1 ? kinectManager.GetUserIdByIndex(i) : kinectManager.GetUserIdByIndex(backgroundRemovalManager.PlayerIndex);

                if (userId != 0)
                {
                    List<Vector2> bodycolDatas = new List<Vector2>();
                    for (int j = 0; j < (int)KinectInterop.JointType.Count; j++)
                    {
                        Vector2 point = kinectManager.GetJointColorMapPos(userId, j);
                        // Normalized positions are scaled to color pixels with y flipped: (0.5,
                        // 0.25) on a 1920x1080 image becomes (960, 810). The list is indexed by
                        // joint number, which ApplyHeadMask relies on.
                        bodycolDatas.Add(new Vector2(point.x * kinectManager.GetColorImageWidth(), (1 - point.y) * kinectManager.GetColorImageHeight()));

                    }
                    ApplyHeadMask(sensorData, bodycolDatas);
                }

                if (backgroundRemovalManager.PlayerIndex != -1)
                {
                    break;
                }
            }
        }
    }
}
