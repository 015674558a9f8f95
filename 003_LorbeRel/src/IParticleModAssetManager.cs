/*
 * Mod asset manager that can also remove its mod assets.
 */
namespace LorbeRel
{
	public interface IParticleModAssetManager : IModAssetManager
    { 
		void RemoveModAssets ();
    }
}
