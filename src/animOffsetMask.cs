/*
 * Each frame, in edit mode as well as play mode, writes ofMask to the first material's _OffsetMask
 * and sets its _TintColor to a blend of startColor and endColor.
 */
using UnityEngine;

[ExecuteInEditMode]

public class animOffsetMask : MonoBehaviour {

	private float z;
	public Color startColor = new Color(0.145F,0.392F,0.49F,-0.5F);
	public Color endColor = new Color(0.49F,0.49F,0.49F,0.533F);
	public float t = 0.0F;
	public float ofMask;

	// Use this for initialization
	void Start () 
	{
			
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The blend weight rises from 0 to about 1 at t = 0.6 (0.6 × 1.66 = 0.996), then falls
		// back to 0 at t = 1 (2.5 − 2.5 = 0).
		if (t < 0.6F) {
			z = t*1.66F;
				} else {
			z = (2.5F - t*2.5F);
		}

		GetComponent<Renderer>().materials[0].SetFloat("_OffsetMask", ofMask);
		GetComponent<Renderer>().materials[0].SetColor("_TintColor", Color.Lerp(startColor, endColor, z));
	}
}
