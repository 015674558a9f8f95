/*
 * Lists timeout triggers whose values are distinct bits, so they can be OR-ed together.
 */
using UnityEngine;

namespace LorbeRel.State
{
    public enum TimeOutCondition
    {
        StaticTimeCount = 1,
        NoInteraction = 2,
        NoUserDetected = 4,
    }
}
