// Stand-in for the Unity Standard Assets TiltShift image effect: a component that can only be enabled or disabled (no rendering).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
	}

	public class TiltShift : PostEffectsBase
	{
	}
}
