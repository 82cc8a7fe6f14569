/*
 * Draws one tutorial key hint next to the player: a key cap showing the bound key's letter and an
 * arrow pointing in that control's direction. Awake finds the key, arrow and text children, writes
 * the label and stores the key's starting material. Update then moves the hint to the player,
 * places the key cap on a circle, aims the arrow and swaps in AlternativeMaterial while the key is
 * held.
 */
using UnityEngine;

public class PLAYER_TUTORIAL_LETTER : MonoBehaviour {

    public Material AlternativeMaterial;
    public float AngularOffset;
    public CONTROL_NAME ControlName;
    public float Offset;
    public float ArrowOffset;

    private Material BaseMaterial;
    private GameObject KeyObject;
    private GameObject ArrowObject;
    private GameObject TextObject;
    
    private void Awake()
    {
        KeyObject = transform.Find("key").gameObject;
        ArrowObject = transform.Find("arrow").gameObject;
        TextObject = KeyObject.transform.Find("key_value").gameObject;

        // The label is written before the material is stored; Update rewrites it every frame, so
        // rebinding or a language change shows up without reloading.
        UpdateGroundText();

        BaseMaterial = KeyObject.GetComponent<Renderer>().material;
    }

    private void UpdateGroundText()
    {
        // Takes the first key bound to the control, turns it into a string, lowercases it and
        // keeps its first character.
        char key_char = GAMEOBJECT_MANAGER.ControlsManager.GetControlKey(ControlName)[0].ToString().ToLower()[0];
		// The language name is lowercased before comparing, so any capitalisation of the name
		// matches.
		if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().Language.ToLower() == "russian")
		{
			if (key_char == 'e')
			{
				TextObject.GetComponent<TMPro.TextMeshPro>().text = "у";
			}
			else if (key_char == 'f')
			{
				TextObject.GetComponent<TMPro.TextMeshPro>().text = "а";
			}
			else if (key_char == 'i')
			{
				TextObject.GetComponent<TMPro.TextMeshPro>().text = "О";
			}
			else if (key_char == 'j')
			{
				TextObject.GetComponent<TMPro.TextMeshPro>().text = "Ш";
			}
			else if (key_char == 'w')
			{
				TextObject.GetComponent<TMPro.TextMeshPro>().text = "Ц";
			}
			else if (key_char == 'a')
			{
				TextObject.GetComponent<TMPro.TextMeshPro>().text = "Ф";
			}
			else if (key_char == 's')
			{
				TextObject.GetComponent<TMPro.TextMeshPro>().text = "Ы";
			}
			else if (key_char == 'd')
			{
				TextObject.GetComponent<TMPro.TextMeshPro>().text = "В";
			}
			else
			{
				// Keys without a fixed replacement show their lowercase Latin character, as they
				// do for every other language.
				TextObject.GetComponent<TMPro.TextMeshPro>().text = key_char.ToString();
			}
		}
		else
		{
			TextObject.GetComponent<TMPro.TextMeshPro>().text = key_char.ToString();
   		}
    }
	private void Update()
	{
		Vector3 key_original_direction = GAMEOBJECT_MANAGER.ControlsManager.GetDirectionForControl(ControlName);
		
		key_original_direction.Normalize ();

		transform.position = GAMEOBJECT_MANAGER.Player.transform.position;
        
        UpdateGroundText();
        // Places the key cap on a circle of radius Offset, with the angle measured from local up:
        // AngularOffset 0 and Offset 2 give (0, 2, 0), and AngularOffset 90 gives (2, 0, 0).
        KeyObject.transform.localPosition = new Vector3(Mathf.Sin(Mathf.Deg2Rad * AngularOffset), Mathf.Cos(Mathf.Deg2Rad * AngularOffset), 0.0f) * Offset;
        ArrowObject.transform.position = KeyObject.transform.position;
        // The direction's x and z are mapped onto the arrow's local x and y, so the arrow lies in
        // the hint's plane and points along the control's direction.
        ArrowObject.transform.localRotation = Quaternion.LookRotation(Vector3.forward, new Vector3(key_original_direction.x, key_original_direction.z, 0.0f));
        // The arrow starts at the key cap and is then pushed ArrowOffset units along the
        // normalized direction.
        ArrowObject.transform.position += key_original_direction * ArrowOffset;

		if(Input.GetKey(GAMEOBJECT_MANAGER.ControlsManager.GetControlKey(ControlName)[0]))
		{
			KeyObject.GetComponent<Renderer>().material = AlternativeMaterial;
		}
		else
		{
			KeyObject.GetComponent<Renderer>().material = BaseMaterial;
		}
	}
	
}
