// Stand-in for the MMDispenser library's ESLManager: the manager of the kiosk's electronic shelf
// label (ESL) dispenser device. There is no such device here; TaskOn records that the task was
// switched on and logs it.
using LorbeRel;
using UnityEngine;

namespace MMDispenser
{
    public class ESLManager : ManagerBehaviour<ESLManager>, IESLManager
    {
        public bool IsTaskOn { get; private set; }

        protected override void Awake()
        {
            if (!_instance) _instance = this;
        }

        public void TaskOn()
        {
            IsTaskOn = true;
            Debug.Log("[ESLManager] Task on");
        }
    }
}
