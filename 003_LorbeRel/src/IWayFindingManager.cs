/*
 * Reports whether wayfinding is supported and shows it, optionally for one media id.
 */
using System;
namespace LorbeRel
{
	public interface IWayFindingManager
    {
		bool IsSupportWayFinding { get; }
		void ShowWayFinding(String MediaId);
		void ShowWayFinding();
    }
}
