/*
 * Counts frames over windows of about one second and draws the last count as an FPS label in the
 * top-left corner.
 */
using UnityEngine;

public class ExplosionsFPS : MonoBehaviour {

	private float timeleft;
	private float fps;
	private int frames;
	private readonly GUIStyle guiStyleHeader = new GUIStyle();

	private void Awake()
	{
		guiStyleHeader.fontSize = 14;
		guiStyleHeader.normal.textColor = new Color(1.0f, 1.0f, 1.0f);
	}

	void OnGUI()
	{
		string fpsMsg = "FPS: " + (int)fps;
		GUI.Label(new Rect(0, 0, 30, 30), fpsMsg, guiStyleHeader);
	}

	private void Update () {
		timeleft -= Time.deltaTime;
		++frames;
		// timeleft starts at zero, so the first frame shows an FPS of 1.
		if (timeleft <= 0.0d)
		{
			fps = frames;
			timeleft = 1.0f;
			frames = 0;
		}
	}
}
