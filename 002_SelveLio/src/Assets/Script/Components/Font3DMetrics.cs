/*
 * Declares an empty internal class with no fields or methods.
 */
using Typography.OpenFont.Tables;
using UnityEngine;

namespace Assets.Script.Components
{
	class Font3DMetrics
    {
    }
}
