/*
 * Plays and stops background music and sound effect clips separately.
 */
using UnityEngine;

namespace LorbeRel
{
	public interface ISoundManager
    {
		void PlayBGM(AudioClip clip);
		void StopBGM();
		void PlaySFX(AudioClip clip);
		void StopSFX();
	}
}
