using UnityEngine;

public class EFFECT_ROTATE : MonoBehaviour {
	public Vector3 RotationAngle;
	// Update is called once per frame
	void Update () {
		transform.Rotate(RotationAngle*Time.deltaTime*100);

	}
}
