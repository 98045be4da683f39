/*
 * Loads the scene named by GameFlow.SceneToTransit asynchronously and shows its progress on a
 * slider and a percentage label, updated every frame until loading finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingScene : MonoBehaviour
{
	public Slider Progress;

	public Text ProgressText;

	private AsyncOperation async;

	private void Start()
	{
		StartCoroutine(LoadAsynk());
	}

	public IEnumerator LoadAsynk()
	{
		string level = GameFlow.SceneToTransit;
		Progress.value = 0f;
		ProgressText.text = "0%";
		async = SceneManager.LoadSceneAsync(level);
		while (!async.isDone)
		{
			// Progress runs from 0 to 1 and is scaled and truncated, so 0.456 shows as "45%".
			int loadProgress = (int)(async.progress * 100f);
			ProgressText.text = loadProgress + "%";
			Progress.value = async.progress;
			yield return null;
		}
	}

	private void TransitEnable()
	{
		async.allowSceneActivation = true;
	}
}
