/*
 * On start, stores the SharingManager, MMPipeControl and UserSizeManager singletons on
 * DorvaRoInterop.Instance; Update does nothing.
 */
using LorbeRel;
using UMod;
using UnityEngine;

public class ModMain : MonoBehaviour
{
    void Start()
    {
        LorbeRel.DorvaRoInterop.Instance.SharingManager = SharingManager.Instance;
        LorbeRel.DorvaRoInterop.Instance.MMPipeControl = MMPipeControl.Instance;
        LorbeRel.DorvaRoInterop.Instance.UserSizeManager = UserSizeManager.Instance;
    }

    void Update()
    {

    }
}
