/*
 * Stores an integer layer identifier that can be read through a getter.
 */
using UnityEngine;

public class PATH_CAMERA : MonoBehaviour
{
	public int Layer_Identifier;
	
	public int GetLayerIndentifier()
	{
		return Layer_Identifier;
	}
	
	public void SetLayerIndentifier(int new_ID)
	{	
	}	
}
