// Stands in for the FlowLayoutGroup UI asset (a layout group that wraps children into rows).
// The project only names the type (an unused field of DebugController); nothing is laid out here.
using UnityEngine.EventSystems;

public class FlowLayoutGroup : UIBehaviour
{
}
