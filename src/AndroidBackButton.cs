using UnityEngine;

public class AndroidBackButton : MonoBehaviour{

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Unity reports the Android back key as Escape, so this asks the player whether to quit.
		if(Input.GetKeyDown(KeyCode.Escape)){
			// Skips the prompt when no FormManager instance exists yet, such as during scene
			// loading.
			if(FormManager.Instance!=null){
				FormManager.Instance.OnExitMessage();
			}
		}
	}
}
