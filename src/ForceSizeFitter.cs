/*
 * On start, sets this RectTransform's width to NumberOfElements times the width of the object
 * named "Canvas" and keeps its height; for example 5 × 1080 gives 5400.
 */
using UnityEngine;

public class ForceSizeFitter : MonoBehaviour {
	private RectTransform Transform;
	public int NumberOfElements = 5;
	void Start () {
		Transform = GetComponent<RectTransform>();
		GameObject canvas = GameObject.Find("Canvas");

		Transform.sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width * NumberOfElements, Transform.sizeDelta.y);
		Debug.Log(Transform.sizeDelta);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
