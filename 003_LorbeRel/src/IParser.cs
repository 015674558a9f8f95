/*
 * Decodes a Color32 pixel buffer of the given width and height into a result.
 */
using UnityEngine;

namespace LorbeRel
{
	public interface IParser
	{
		ParserResult Decode (Color32[] colors, int width, int height);
	}
}
