using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Collects keypresses from a scanner that types like a keyboard and publishes a code once
/// codeLength valid keys arrive without a gap longer than timeout.
/// </summary>
public class KeyboardBarCodeReader : MonoBehaviour {

	public string code = string.Empty;
	public List<string> codeList = new List<string>();
	public float timeout = 3.0f;
	public int codeLength = 16;
	public string[] validKeys = new string[] {"0","1","2","3","4","5","6","7","8","9","a","b","c","d","e","f"};
	public UnityEvent newCodeCallback;
	
	private List<string> codeAccumulator = new List<string>();
	private float timeoutTime;

	// Use this for initialization
	void Start () {
		timeoutTime = Time.time + timeout;
	}
	
	// Update is called once per frame
	void Update () {
		// A pause longer than timeout discards a partial code so stray keys do not join the next
		// scan.
		if (timeoutTime <= Time.time) {//If we have timed out we want to clear our accumulator...
			codeAccumulator.Clear(); // new combination
			timeoutTime = Time.time + timeout;
		}

		//Check all our keys...
		foreach (string key in validKeys) {
			// Keys outside validKeys are ignored and do not restart the timeout.
			if (Input.GetKeyDown(key)) {
				codeAccumulator.Add(key);
				timeoutTime = Time.time + timeout;
			}

		}// end foreach

		if (codeAccumulator.Count >= codeLength)
		{
			codeList.Clear();
			string tempCode = string.Empty;
			// Only the first codeLength keys are taken; extra keys stay queued as the start of the
			// next code.
			for (int x = 0; x < codeLength; ++x)
			{
				codeList.Add(codeAccumulator[0]);
				tempCode += codeAccumulator[0];
				codeAccumulator.RemoveAt(0);
			}
			code = tempCode;
			Debug.Log("Code = \"" + code + "\"");
			if (newCodeCallback != null)
				newCodeCallback.Invoke();
		}
	} // END Update
}
