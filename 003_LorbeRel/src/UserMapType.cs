/*
 * Lists user map kinds; None comes first, so it has the value 0 and is the enum's default.
 */
using UnityEngine;
using UnityEngine.Events;
using LorbeRel.DSLR;
using LorbeRel.State;
using System;
using LorbeRel.Video;
using UnityObject = UnityEngine.Object;

namespace LorbeRel
{
    public enum UserMapType
    {
        None,
        RawUserDepth,
        BodyTexture,
        UserTexture,
        CutOutTexture
    }

}
