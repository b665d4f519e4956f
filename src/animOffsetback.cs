using UnityEngine;

public class animOffsetback : MonoBehaviour {
	public float t = 0.0F;
	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
		t += Time.deltaTime;
		// The negative sign scrolls backward, fifty times faster than animOffset2.
		GetComponent<Renderer>().materials[0].SetFloat("_Offset", -t*25);
	}
}
