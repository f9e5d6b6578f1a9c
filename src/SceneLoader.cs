/*
 * On the first Update it starts two coroutines. One cycles a Loading label with zero to three
 * dots, one per second, while its object stays active. The other waits a second at low background
 * priority, then loads the scene at the configured build index asynchronously and shows progress
 * as an image fill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
	[SerializeField]
	private int scene;

    [SerializeField]
    private Text loadingText;

    public Image slider;
    public Text loadingAmountText;

    private bool loadScene = false;
	
	// Update is called once per frame
	void Update () 
	{
		// The flag makes both coroutines start exactly once, on the first frame.
		if (loadScene == false) 
		{
            loadScene = true;

            StartCoroutine(ProcessLoadingText());
			StartCoroutine(LoadNewScene());
		}
	}

    private IEnumerator ProcessLoadingText()
    {
        while (loadingText.gameObject.activeSelf)
        {
            loadingText.text = "Loading";
            yield return new WaitForSeconds(1f);

            loadingText.text = "Loading.";
            yield return new WaitForSeconds(1f);

            loadingText.text = "Loading..";
            yield return new WaitForSeconds(1f);

            loadingText.text = "Loading...";
            yield return new WaitForSeconds(1f);
        }
    }

	IEnumerator LoadNewScene()
    {
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        // A one-second pause before loading begins, so the label is already cycling.
        yield return new WaitForSeconds(1f);

        AsyncOperation async = SceneManager.LoadSceneAsync(scene);

        while (!async.isDone)
        {
            // Fill follows the async progress value from 0 to 1 each frame until the load
            // finishes.
            slider.fillAmount = async.progress;

            yield return null;
        }   
    }
}
