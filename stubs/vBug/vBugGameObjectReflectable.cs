// Stand-in for vBug's GameObject reflection marker: an empty component.
using UnityEngine;

public class vBugGameObjectReflectable : MonoBehaviour
{
}
