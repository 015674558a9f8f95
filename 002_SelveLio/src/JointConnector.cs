using UnityEngine;

/// <summary>
/// A bone line between two joints, by joint index (SkeletonJointDisplay). A struct, like
/// HumanBoneJointConnector, its Transform-based twin.
/// </summary>
public struct JointConnector
{
    public LineRenderer lineRenderer;
    public int from;
    public int to;
}
