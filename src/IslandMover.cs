using UnityEngine;

public class IslandMover : MonoBehaviour {
	float period;
	float phase;
	public Vector3 startPos;

	public float minPeriod = 1f;
	public float maxPeriod = 3f;

	public float amp = 0.1f;
	// Use this for initialization
	void Start () {
		// The start is captured once, so later changes to localPosition are overwritten every
		// frame.
		startPos = transform.localPosition;
		period = Random.Range(minPeriod, maxPeriod);
		phase = Random.value;
	}
	
	// Update is called once per frame
	void Update () {
		// A full cycle lasts 2π * period seconds. For example, period 2 gives about 12.6 s.
		transform.localPosition = startPos + Vector3.up * amp * Mathf.Sin(Time.time / period + phase);
	}
}
