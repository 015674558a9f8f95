/*
 * Event types: one reports the manager and a language type, the other the whole language
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace LorbeRel
{
    public class LocalizationChanged : UnityEvent<LocalizationManager, LocalizationType>
    {

    }

    public class LocalizationDataChanged : UnityEvent<Dictionary<string, LocalizationData>>
    {

    }

}
