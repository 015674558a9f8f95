/*
 * Encodes a string into a QR texture, optionally with encoder options.
 */
using UnityEngine;

namespace LorbeRel
{
	public interface IQRTool
	{
		Texture2D Encode(string valueStr);

		Texture2D Encode(string valueStr, QREncoderOption option);
	}
}
