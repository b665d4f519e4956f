using UnityEngine;

public class animOffset2 : MonoBehaviour {

	public float t = 0.0F;

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
		// t keeps growing while the object lives, so the offset is never wrapped back.
		t += Time.deltaTime;
		GetComponent<Renderer>().materials[0].SetFloat("_Offset", t/2);
	}
}
