/*
 * Holds one settable callback that receives string messages.
 */
using UnityEngine.Events;

namespace LorbeRel
{
	public interface IPulsarListener
    {
		UnityAction<string> MessageTrigger { get; set; }
    }
}
