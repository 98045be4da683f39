/*
 * Sets the attached camera's orthographic size each time a UI switch event fires. It picks one of
 * two inspector-set sizes by the target menu type, then overrides that choice when the menu
 * GameManager reports as current is a leveled or endless game. It subscribes in Awake and
 * unsubscribes in OnDestroy, and looks up the camera lazily in case the event arrives before
 * Start.
 */
using UnityEngine;


public class BoardCameraScaler : MonoBehaviour
{
	private Camera _camera;
	public float _defaultCameraScale;
	public float _needCameraScale;
	Vector3 needCameraTransform;
	Vector3 defaultCameraPosition;

	void Awake()
	{
		EventManager.OnUISwitchNeededEvent += OnUISwitchNeeded;
	}
	
	void OnDestroy()
	{
		EventManager.OnUISwitchNeededEvent -= OnUISwitchNeeded;
	}

	void Start () 
	{
		if(_camera == null)
		{
			_camera = transform.GetComponent<Camera>();
		}
	}

	private void OnUISwitchNeeded(EventData e)
	{
		if(_camera == null)
		{
			_camera = transform.GetComponent<Camera>();
		}

		UISetType CurrentUIType = (UISetType)e.Data["setid"];
		UISetType PreviousUIType = Singleton<GameManager>.Instance.CurrentMenu;

		if(CurrentUIType == UISetType.LeveledGame || CurrentUIType == UISetType.EndlessGame || CurrentUIType == UISetType.ChallengeGame || CurrentUIType == UISetType.MainMenu)
			_camera.orthographicSize = _needCameraScale;
		else
			_camera.orthographicSize = _defaultCameraScale;

		// This check runs after the target-based choice, so it wins: a 1440x2880 screen gets 10.5
		// here whatever the target menu was.
		if(PreviousUIType == UISetType.LeveledGame || PreviousUIType == UISetType.EndlessGame)
		{
			if(ActiveCameraScaler())
			{
				_camera.orthographicSize = 10.5f;
			}
			else
			{
				_camera.orthographicSize = _needCameraScale;
			}
		}
	}

	/// <summary>
	/// Returns true only for screens of exactly 1440x2960 or 1440x2880 pixels.
	/// </summary>
	public bool ActiveCameraScaler()
	{
		bool firstResolution = false;
		if(Screen.width == 1440 && Screen.height == 2960)
		{
			firstResolution = true;
		}

		if(Screen.width == 1440 && Screen.height == 2880)
		{
			firstResolution = true;
		}

		return firstResolution;
	}

}
