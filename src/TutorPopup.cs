/*
 * Shows tutorial popups over a match board one at a time from a queue of TutorPopupInfo values,
 * which LoadTutorsInfo registers by id when Start runs. ShowTutorPopup enqueues an entry and
 * displays it only when the queue was empty. ShowNext sets up the text, close button, hand or
 * arrow, highlighted UI canvases and blocker overlay, and for forced swipes starts a coroutine
 * that walks the player through pairs of board positions. HideCurrentPopup fades the head out,
 * removes it, shows the next entry and reports both results to the board. The static fields
 * NEEDED_A, NEEDED_B, IS_BLOCKED_BY_BLOCKER and BOOSTER_TO_CLICK carry the current restriction to
 * other code: (-1,-1) means none, and (777,777) marks a forced phase that waits for its next pair.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MELDENEX;

public class TutorPopup : MonoBehaviour {
	/// <summary>
	/// Board positions the current tutorial step expects. (-1,-1) clears the step. IS_IN_FORCING
	/// treats any non-negative x as forcing, including the 777 marker.
	/// </summary>
	public static BoardPos NEEDED_A = new BoardPos(-1, -1);
	public static BoardPos NEEDED_B = new BoardPos(-1, -1);
	/// <summary>
	/// Set when a blocker overlay is created or kept. Cleared on Start and after HideBlocker
	/// finishes, unless a new blocker appeared during its fade.
	/// </summary>
	public static bool IS_BLOCKED_BY_BLOCKER = false;
	/// <summary>
	/// Booster the current tutorial asks the player to press, or None. HideUiElements resets it.
	/// </summary>
	public static EBoosterType BOOSTER_TO_CLICK = EBoosterType.None;

	/// <summary>
	/// Duration of the popup, fader and mask fades.
	/// </summary>
	const float SHOW_HIDE_TIME = 0.2f;
	
	GameBoard _board;

	[SerializeField]
	public Text AText;
	[SerializeField]
	public CanvasGroup Group;
	[SerializeField]
	public GameObject AGameObject;
	[SerializeField]
	public RectTransform ATransform;
	[SerializeField]
	public Button CloseButton;

	[SerializeField]
	public GameObject TutorHandObject;
	[SerializeField]
	public RectTransform TutorHandTransform;
	[SerializeField]
	public CanvasGroup TutorHandGroup;
	[SerializeField]
	public GameObject Hand;
	[SerializeField]
	public GameObject Arrow;

	Camera _uiCamera;

	/// <summary>
	/// Every known tutorial keyed by id. TutorPopupInfo must be a struct, because
	/// CreateDefaultTutorInfo fills an unassigned local. Lookups therefore return copies, and every
	/// edit has to be written back to the dictionary.
	/// </summary>
	Dictionary<string, TutorPopupInfo> _possibleTutors;
	/// <summary>
	/// The head is the popup on screen. It is removed only when the fade-out in HideCurrentPopup
	/// completes, and later entries wait their turn.
	/// </summary>
	List<TutorPopupInfo> Queue = new List<TutorPopupInfo>();

	/// <summary>
	/// Set by TerminateTutorial. The forced-swipe loop checks it to exit early and skip marking the
	/// tutorial as shown.
	/// </summary>
	bool _breakTutorial = false;
	bool _correctTutorialMatch = false;
	/// <summary>
	/// True from the start of a forced swipe until its overlay is destroyed. SetCorrectMatchWasMade
	/// reads it.
	/// </summary>
	bool _isInForcingMatch = false;

	/// <summary>
	/// Captured once, so ShowNext can place the text either at this position or 45 units lower.
	/// </summary>
	Vector3 _textDefaultPos;

    // Boosters RectTransforms
    [SerializeField]
    public RectTransform Booster_Swap2;
    [SerializeField]
    public RectTransform Booster_DestroySelected;
    [SerializeField]
    public RectTransform Booster_DestroyRandomX;

    // Other UI Panels RectTransforms
    [SerializeField]
    public RectTransform MovesPanelTransform;

    // Canvases for UI elements
    [SerializeField]
    public Canvas Canvas_Swap2;
    [SerializeField]
    public Canvas Canvas_DestroySelected;
    [SerializeField]
    public Canvas Canvas_DestroyRandomX;
    [SerializeField]
    public Canvas Canvas_QueuePanel;
    [SerializeField]
    public Canvas Canvas_MovesPanel;

    [SerializeField]
	public GameObject DaylyBonusObject;

    void Awake()
	{
		_textDefaultPos = AText.transform.localPosition;
	}
	
	void Start() 
	{
		// Registers with the board so the board can call back into this component, then hides the
		// popup and hand until a tutorial is requested.
		_board = Singleton<GameManager>.Instance.Game;
		_board.SetTutorPopup(this);
		AGameObject.SetActive(false);

		IS_BLOCKED_BY_BLOCKER = false;
		TutorHandObject.SetActive(false);

		// Fills _possibleTutors. ShowTutorPopup and the other lookups throw if they are called
		// before this runs.
		LoadTutorsInfo();
	}

	/// <summary>
	/// Closes the head popup when a press lands outside the popup rectangle, but only while the
	/// close button is visible and interactable (after the fade-in and only for CloseAfterClick
	/// tutorials).
	/// </summary>
	protected void TryClickedOutside()
	{
		if (Queue.Count == 0)
			return;

		if (Input.GetMouseButtonDown(0) || Input.touchCount > 0)
		{
			// Uses Unity's object-to-bool conversion, so the UI camera is fetched on the first
			// press and cached.
			if (_uiCamera == false)
				_uiCamera = Singleton<GameManager>.Instance.GameFlow.GetUICamera();

			if (CloseButton.gameObject.activeSelf && CloseButton.interactable && !RectTransformUtility.RectangleContainsScreenPoint(ATransform, Input.mousePosition, _uiCamera))
				CloseButtonOnCLick();
		}
	}

	/// <summary>
	/// An id already marked as shown is ignored, except WRONG_MATCH_TUTOR, which can repeat. An id
	/// already in the queue is not added twice. An unregistered id throws from the dictionary.
	/// </summary>
	public void ShowTutorPopup(string id)
	{
        if (id != "WRONG_MATCH_TUTOR")
        {
            if (Singleton<GameManager>.Instance.Player.IsTutorialShowed(id))
                return;
        }

		for (int i = 0; i < Queue.Count; i++)
			if (Queue[i].Id == id)
				return;

        Queue.Add(_possibleTutors[id]);

        // For a forced swipe on a real level, the queue panel is prepared for the swipe positions
        // before the tutorial starts.
        if (_possibleTutors[id].ForceSwipe)
        {
			if (!_possibleTutors[id].FakeLevel)
			{
				_board.AQueuePanel.AdjustQueueForForcingTutorial(_board, id, GetForceSwipePosesForTutor(id));
			}
        }

        // Only the first entry starts display. Later entries are shown from HideCurrentPopup's
        // fade completion.
        if (Queue.Count == 1)
			ShowNext();
	}

	/// <summary>
	/// Displays the queue head and returns true, or returns false on an empty queue.
	/// HideCurrentPopup passes this result to the board.
	/// </summary>
	bool ShowNext()
	{
		if (Queue.Count > 0)
		{
			_isInForcingMatch = false;
			TutorPopupInfo info = Queue[0];
			Group.alpha = 0f;

			// The close button stays disabled during the fade-in. The fade completion makes it
			// interactable only for CloseAfterClick tutorials.
			CloseButton.interactable = false;

			if (info.CloseAfterClick)
			{
				CloseButton.gameObject.SetActive(true);
				AText.transform.localPosition = _textDefaultPos;
			}
			else
			{
				CloseButton.gameObject.SetActive(false);
				Vector3 pos = _textDefaultPos;
				// Without a close button the text moves 45 units down. For example, a default of
				// (0, 20) becomes (0, -25).
				pos.y -= 45f;
				AText.transform.localPosition = pos;
			}

			AGameObject.SetActive(true);
			ATransform.anchoredPosition = new Vector3(info.Pos.x, info.Pos.y, 0f);

			// Moves this object last among its siblings so the popup and hand draw over the other
			// UI.
			transform.SetAsLastSibling();

			// Stops any fade still running on the popup before starting a new one.
			LeanTween.cancel(AGameObject);
			
			float delay = info.PopupDelay;
			
			// With ShowPopup off, the panel stays hidden, but the highlights, hand, blocker and
			// forced swipe below still run. WRONG_MATCH_TUTOR is set up this way.
			if (info.ShowPopup)
				LeanTween.value(AGameObject, 0f, 1f, SHOW_HIDE_TIME).setDelay(delay).setOnUpdate((float val) => { Group.alpha = val; }).setOnComplete(() => { CloseButton.interactable = info.CloseAfterClick; });
			else
				AGameObject.SetActive(false);

			// A forced tutorial starts on the text key id_0 and is marked as shown only when its
			// coroutine completes every step. Any other tutorial is marked as shown immediately.
			if (info.ForceSwipe)
			{
				AText.text = Localer.GetText(info.Id + "_0");
				StartCoroutine(ForceSwipeForTutorial(info));
			}
			else
			{
				Singleton<GameManager>.Instance.Player.SetTutorialShowed(info.Id);
				AText.text = Localer.GetText(info.Id);
			}


			// A non-forced tutorial with positions (such as HAMMER_TUTOR_D) uses only the first
			// position. It sets the hand and hole on that slot and clears NEEDED_B. These edits
			// change only this local copy, not the queued or registered entry.
			if (info.ForceSwipe == false && info.ForceSwipePoses != null)
            {
				NEEDED_A = info.ForceSwipePoses[0];
				NEEDED_B = new BoardPos(-1, -1);

				info.IsHand = true;
				// Slot world position, used by TryCreateBlocker for the hole. The HandPos below is
				// the same point in ACanvas local space.
				info.BlockerWithHolePos = _board.GetSlot(NEEDED_A).transform.position; 
				info.HandPos = Singleton<GameManager>.Instance.Game.ACanvas.transform.InverseTransformPoint(_board.GetSlot(NEEDED_A).transform.position);
			}

            TryToShowUiElements(info);

            // The struct comes back modified by value and must be reassigned, or the booster hand
            // position would be lost.
            info = EnableDisableBoosters(info);

			StartCoroutine(TryCreateBlocker(info));

			if (info.IsHand || info.IsArrow)
				ShowHandAtPos(info.HandPos, info.HandRotation, info.IsArrow, info.ArrowDelay);

			return true;
		}
		return false;
	}
	
	public void CloseButtonOnCLick()
	{
		MusicManager.playSound("button_click");
		HideCurrentPopup();
	}

	/// <summary>
	/// Publishes the booster to press and moves the hand next to that booster's button in ACanvas
	/// space. The offset is (-50, +50); for example, a button at (200, -800) puts the hand at (150,
	/// -750). A moves-panel arrow is offset (+50, -50) instead and wins if both apply.
	/// </summary>
	TutorPopupInfo EnableDisableBoosters(TutorPopupInfo info)
    {
		BOOSTER_TO_CLICK = info.ForceClickBooster;

        if (BOOSTER_TO_CLICK != EBoosterType.None)
		{
            if (BOOSTER_TO_CLICK == EBoosterType.DestroySelected)
			{
                info.HandPos = Singleton<GameManager>.Instance.Game.ACanvas.transform.InverseTransformPoint(Booster_DestroySelected.transform.position);
			}
			else if (BOOSTER_TO_CLICK == EBoosterType.Swap2)
			{
				info.HandPos = Singleton<GameManager>.Instance.Game.ACanvas.transform.InverseTransformPoint(Booster_Swap2.transform.position);
			}
			else if (BOOSTER_TO_CLICK == EBoosterType.DestroyRandomX)
			{
				info.HandPos = Singleton<GameManager>.Instance.Game.ACanvas.transform.InverseTransformPoint(Booster_DestroyRandomX.transform.position);
			}

			info.HandPos.x -= 50;
			info.HandPos.y += 50;
		}

        if (info.Show_MovesPanel && info.IsArrow)
		{
			info.HandPos = Singleton<GameManager>.Instance.Game.ACanvas.transform.InverseTransformPoint(MovesPanelTransform.transform.position);
			info.HandPos.x += 50;
			info.HandPos.y -= 50;
		}

		return info;
	}

	/// <summary>
	/// Moves the canvases this tutorial highlights to the UIEffects sorting layer. The moves panel
	/// plays its highlight animation instead.
	/// </summary>
	void TryToShowUiElements(TutorPopupInfo info)
	{
		if (info.Show_QueuePanel)
			Canvas_QueuePanel.sortingLayerName = "UIEffects";

        if (info.Show_BoosterSwap2)
			Canvas_Swap2.sortingLayerName = "UIEffects";

        if (info.Show_BoosterDestroySelected)
			Canvas_DestroySelected.sortingLayerName = "UIEffects";

        if (info.Show_BoosterDestroyRandomX)
			Canvas_DestroyRandomX.sortingLayerName = "UIEffects";

        if (info.Show_MovesPanel)
            Canvas_MovesPanel.GetComponent<MovesPanel>().PlayHighlightAnimation();
	}

	/// <summary>
	/// Resets every highlightable canvas to UI whether or not it was lifted. The moves panel plays
	/// its unhighlight animation only when its canvas is off the UI layer.
	/// </summary>
	void HideUiElements(TutorPopupInfo info)
    {
        BOOSTER_TO_CLICK = EBoosterType.None;

        Canvas_QueuePanel.sortingLayerName = "UI";
        Canvas_Swap2.sortingLayerName = "UI";
        Canvas_DestroySelected.sortingLayerName = "UI";
        Canvas_DestroyRandomX.sortingLayerName = "UI";

        if (Canvas_MovesPanel.sortingLayerName != "UI")
            Canvas_MovesPanel.GetComponent<MovesPanel>().PlayUnighlightAnimation();
    }

	/// <summary>
	/// Starts the close of the head popup. Highlights, the hand and the NEEDED positions reset at
	/// once, while queue removal waits for the fade-out. A call on an empty queue does nothing.
	/// </summary>
	public void HideCurrentPopup()
	{
		if (Queue.Count == 0)
        {
            return;
        }
        

        TutorPopupInfo info = Queue[0];

		// Releases the click catcher and removes the raycaster and canvas from DaylyBonusObject.
		if (info.ShowClicksCatcher)
        {
            GameFlow.DenyHideClickCatcher = false;
            Singleton<GameManager>.Instance.GameFlow.HideClicksCatcher();

            Destroy(DaylyBonusObject.GetComponent<GraphicRaycaster>());
            Destroy(DaylyBonusObject.GetComponent<Canvas>());
        }

		// Reports user-experience step 2 once the first-level tutorial is closed.
		if (info.Id == "LEVEL_1_TUTOR")
        {
			Singleton<GameManager>.Instance.Analytics.AnalyticsStartUserExpirience(2);
		}
			
        HideUiElements(info);

        NEEDED_A = new BoardPos(-1, -1);
		NEEDED_B = new BoardPos(-1, -1);
		
		CloseButton.interactable = false;
		
		// Cancelling here also drops an earlier fade-out's completion. The head is then removed
		// only by the fade started below.
		LeanTween.cancel(AGameObject);

		HideHand();

		// When the fade finishes, the head is removed and the next entry is shown. The board
		// learns which tutorial closed and whether another one followed.
		LeanTween.value(AGameObject, Group.alpha, 0f, SHOW_HIDE_TIME).setOnUpdate((float val) => { Group.alpha = val; }).setOnComplete(() => {
			Queue.RemoveAt(0);
			AGameObject.SetActive(false);
			_board.OnTutorPopupClosed(info.Id, ShowNext());
		});
        
		// A blocker is faded away only when HideBlockerAfterTutor is set. Otherwise just its hole
		// shrinks, and the fader stays for the next tutorial in the chain; TryCreateBlocker reuses
		// it without fading in again.
		if (_tutorialObj)
		{
			IS_BLOCKED_BY_BLOCKER = true;

			if (info.HideBlockerAfterTutor)
				HideBlocker();
			else
			{
				GameObject mask = _tutorialObj.transform.Find("Mask").gameObject;
				LeanTween.cancel(mask);
				LeanTween.scale(mask, new Vector3(0f, 0f, 1f), 0.19f);
			}
		}
    }

    /// <summary>
    /// Drops every queued entry except the head, which is still on screen or driven by a coroutine.
    /// _breakTutorial makes ForceSwipeForTutorial exit and close that head. The flag is reset only
    /// when the next forced swipe starts.
    /// </summary>
    public void TerminateTutorial()
    {
        if (Queue.Count == 0)
            return;

        for (int i = Queue.Count - 1; i > 0; i--)
        {
            Queue.RemoveAt(i);
        }

        _breakTutorial = true;

		NEEDED_A = new BoardPos(-1, -1);
		NEEDED_B = new BoardPos(-1, -1);
	}

	/// <summary>
	/// Reports a correct swap to the forced-swipe loop. During forcing, NEEDED_A/B return to the
	/// 777 marker until the loop assigns the next pair.
	/// </summary>
	public void SetCorrectMatchWasMade()
	{
		_correctTutorialMatch = true;
		if (_isInForcingMatch)
		{
			NEEDED_A = new BoardPos(777, 777);
			NEEDED_B = new BoardPos(777, 777);
		}
	}

	/// <summary>
	/// Blocker overlay shared by consecutive tutorials. It is created in TryCreateBlocker and
	/// released in HideBlocker together with its fader.
	/// </summary>
	GameObject _tutorialObj;
	SpriteRenderer _tutorialFader;

	/// <summary>
	/// Runs a forced swipe. ForceSwipePoses holds consecutive pairs, and step k uses indices 2k and
	/// 2k+1. For LEVEL_2_TUTOR the four positions give two steps: (3,4)-(3,5), then (4,4)-(5,4). An
	/// odd last position is never used, because the loop ends at Count/2 steps.
	/// </summary>
	public IEnumerator ForceSwipeForTutorial(TutorPopupInfo info)
	{
		// WRONG_MATCH_TUTOR only shows its positions. NEEDED_A/B stay at the marker, and each step
		// waits a fixed 1.2 seconds instead of for a match.
		bool noNeedToMatch = info.Id == "WRONG_MATCH_TUTOR";

		yield return new WaitForSeconds(info.Delay);

		// Non-negative marker values make IS_IN_FORCING true during the intro, before any pair is
		// set.
		NEEDED_A = new BoardPos(777, 777);
		NEEDED_B = new BoardPos(777, 777);
		_isInForcingMatch = true;

		List<BoardPos> steps = info.ForceSwipePoses;
		_correctTutorialMatch = false;

		// Original pipe scales are saved so they can be restored after the pulsing is cancelled.
		Vector3 ui1Scale = _board.AQueuePanel.Pipes[0].transform.localScale;
		Vector3 ui2Scale = _board.AQueuePanel.Pipes[1].transform.localScale;

		LTDescr pulsateUI1 = null;
		LTDescr pulsateUI2 = null;

		float alpha = 0.6f;

		int step = 0;
		bool tutorialPassed = false;
		_breakTutorial = false;
		
		// This overlay is separate from _tutorialObj and belongs only to this coroutine. It is
		// destroyed when the loop ends.
		GameObject tutorialObj = (GameObject)Instantiate(Resources.Load("Level1Tutorial"), _board.transform);

		SpriteMask tutorialMask = tutorialObj.transform.Find("Mask").GetComponent<SpriteMask>();
		GameObject tutorialHand = tutorialMask.transform.Find("Hand").gameObject;

		tutorialMask.enabled = false;
		tutorialHand.SetActive(false);

		SpriteRenderer tutorialFader = tutorialObj.transform.Find("Fader").GetComponent<SpriteRenderer>();
		// The fader is stretched to cover the board and starts transparent. It fades to 0.6 alpha
		// below.
		tutorialFader.transform.localScale = new Vector3(120f, 120f, 0f);
		tutorialFader.color = new Color(tutorialFader.color.r, tutorialFader.color.g, tutorialFader.color.b, 0f);
		tutorialFader.enabled = false;

		if (info.Id.EndsWith("_A"))
		{
			yield return new WaitForSeconds(0.5f);
		}

		LeanTween.alpha(tutorialFader.gameObject, alpha, SHOW_HIDE_TIME);

		tutorialMask.transform.localScale = Vector3.zero;

		while (tutorialPassed == false && _breakTutorial == false)
        {
			// Each step looks up the text key id_step (id_0, id_1, ...). A result starting with #
			// leaves the current text in place.
			string newText = Localer.GetText(info.Id + "_" + step.ToString());
			if (!newText.StartsWith("#"))
			{
				AText.text = Localer.GetText(info.Id + "_" + step.ToString());
			}
			

			tutorialFader.enabled = true;

			// Both pipes pulse to half scale and back, with three ping-pong loops per step.
			pulsateUI1 = LeanTween.scale(_board.AQueuePanel.Pipes[0].GetComponent<RectTransform>(), 
				                                      new Vector3(0.5f, 0.5f, 0.5f), 
				                                      SHOW_HIDE_TIME)
				                                      .setLoopPingPong(3)
				                                      .setDelay(0.15f);

			pulsateUI2 = LeanTween.scale(_board.AQueuePanel.Pipes[1].GetComponent<RectTransform>(), 
				                                      new Vector3(0.5f, 0.5f, 0.5f), 
				                                      SHOW_HIDE_TIME)
				                                      .setLoopPingPong(3)
				                                      .setDelay(0.15f);

			yield return new WaitForSeconds(1.07f);

			if (_breakTutorial == false)
			{
				tutorialMask.enabled = true;

				BoardPos pos1 = steps[step * 2];
				BoardPos pos2 = steps[step * 2 + 1];

				if (noNeedToMatch == false)
				{	
					NEEDED_A = pos1;
					NEEDED_B = pos2;
				}

				// The hole mask sits on the first slot of the pair. It keeps 0° when both slots
				// share y and turns 90° otherwise. For example, (3,4)-(3,5) gives 90° and
				// (4,4)-(5,4) gives 0°.
				tutorialMask.transform.position = _board.Slots[pos1.x, pos1.y].transform.position;

				if (pos1.y == pos2.y)
				{
					tutorialMask.transform.eulerAngles = new Vector3(0f, 0f, 0f);
				}
				else
				{
					tutorialMask.transform.eulerAngles = new Vector3(0f, 0f, 90f);
				}

				LeanTween.scale(tutorialMask.gameObject, Vector3.one, SHOW_HIDE_TIME).setOnComplete(() => tutorialHand.SetActive(true)); 
			}

			if (noNeedToMatch == false)
			{
				// Polls once per frame until SetCorrectMatchWasMade or TerminateTutorial sets its
				// flag.
				while (_correctTutorialMatch == false && _breakTutorial == false)
					yield return null;
			}
			else
			{
				yield return new WaitForSeconds(1.2f);
			}

			// Cleared so the next step waits for a new report.
			_correctTutorialMatch = false;
			tutorialHand.SetActive(false);

			step++;
			if (_breakTutorial == false)
				yield return new WaitForSeconds(0.3f);
			tutorialMask.transform.localScale = Vector3.zero;

			// Only a run that completes every step marks the tutorial as shown. A terminated run
			// stays unmarked and can show again.
			if (step == steps.Count / 2 && _breakTutorial == false)
			{
				tutorialMask.enabled = false;
				tutorialPassed = true;

				Singleton<GameManager>.Instance.Player.SetTutorialShowed(info.Id);
			}
			
			// Analytics steps continue after step 2 from the first level. LEVEL_2_TUTOR reports 4
			// and then 5.
			if (info.Id == "LEVEL_2_TUTOR")
            {
				Singleton<GameManager>.Instance.Analytics.AnalyticsStartUserExpirience(step + 3);
			}
		}
		
		// A terminated run removes its overlay at once. A completed run fades the fader first, and
		// forcing stays active until that fade ends.
		if (_breakTutorial == true)
		{
			Destroy(tutorialObj);
			_isInForcingMatch = false;
		}
		else
		{
			LeanTween.alpha(tutorialFader.gameObject, 0f, SHOW_HIDE_TIME).setOnComplete(() => {
				Destroy(tutorialObj);
				_isInForcingMatch = false;
			});
		}

		// Stops the pipe pulses and restores the saved scales, so an interrupted pulse does not
		// leave a pipe at half size.
		if (pulsateUI1 != null)
			LeanTween.cancel(_board.AQueuePanel.Pipes[0].gameObject, pulsateUI1.id);

		if (pulsateUI2 != null)
			LeanTween.cancel(_board.AQueuePanel.Pipes[1].gameObject, pulsateUI2.id);

		_board.AQueuePanel.Pipes[0].transform.localScale = ui1Scale;
		_board.AQueuePanel.Pipes[1].transform.localScale = ui2Scale;

		// Forced tutorials have no close button path of their own. This call closes them after
		// completion or termination.
		HideCurrentPopup();
		yield return null;
	}

	/// <summary>
	/// After info.Delay, dims the board for tutorials that block play or ask for a booster; any
	/// other tutorial does nothing here. An existing blocker is reused, and its current fader alpha
	/// decides whether it needs to fade in again.
	/// </summary>
	public IEnumerator TryCreateBlocker(TutorPopupInfo info)
	{
		yield return new WaitForSeconds(info.Delay);

		float startAlpha = 0f;

		if (info.BlockGamePlay == false && info.ForceClickBooster == EBoosterType.None)
		{
			yield return null;
			yield break;
		}

		IS_BLOCKED_BY_BLOCKER = true;

		float alpha = 0.6f;

		if (_tutorialObj == null)
        {
			startAlpha = 0f;

			_tutorialObj = (GameObject)Instantiate(Resources.Load("TutorialBlocker"), _board.transform);

			_tutorialFader = _tutorialObj.transform.Find("Fader").GetComponent<SpriteRenderer>();
			// Adds 120 to the prefab's fader scale so it covers the board. The forced-swipe
			// overlay sets its scale to exactly 120.
			_tutorialFader.transform.localScale += new Vector3(120f, 120f, 0f);
		}
		else
        {
			startAlpha = _tutorialFader.color.a;
		}

		SpriteMask tutorialMask = _tutorialObj.transform.Find("Mask").GetComponent<SpriteMask>();
		tutorialMask.enabled = false;

		// A fresh or fully transparent fader is hidden and then faded to 0.6 after half a second.
		// A visible fader from the previous tutorial keeps its alpha.
		if (startAlpha == 0f)
        {
			_tutorialFader.color = new Color(_tutorialFader.color.r, _tutorialFader.color.g, _tutorialFader.color.b, startAlpha);
			_tutorialFader.enabled = false;
		}

		yield return new WaitForSeconds(0.5f);

		if (startAlpha == 0f)
		{
			_tutorialFader.enabled = true;
			LeanTween.alpha(_tutorialFader.gameObject, alpha, SHOW_HIDE_TIME);
		}

		tutorialMask.transform.localScale = Vector3.zero;

		// Cuts a hole at the world x and y of BlockerWithHolePos, keeping the mask's z. It grows
		// to scale 1, or 1.25 when a booster has to be pressed.
		if (info.BlockerWithHole)
        {
			float scale = 1.0f;
            if (info.ForceClickBooster != EBoosterType.None)
			{
				scale = 1.25f;
			}

			tutorialMask.enabled = true;

			Vector3 tmp = tutorialMask.transform.position;
			tmp.x = info.BlockerWithHolePos.x;
			tmp.y = info.BlockerWithHolePos.y;

			tutorialMask.transform.position = tmp;

			LeanTween.scale(tutorialMask.gameObject, new Vector3(scale, scale, 1f), 0.15f);
		}

		yield return null;
	}

	/// <summary>
	/// Clears the shared fields at once, so a following TryCreateBlocker builds a new overlay. The
	/// old one is destroyed after its fade. IS_BLOCKED_BY_BLOCKER is cleared only if no new blocker
	/// exists by then.
	/// </summary>
	public void HideBlocker()
	{
		if (_tutorialObj)
		{
			GameObject localTutorialObj = _tutorialObj;
			GameObject tmp = _tutorialFader.gameObject;

			_tutorialObj = null;
			_tutorialFader = null;

			LeanTween.alpha(tmp, 0f, SHOW_HIDE_TIME).setOnComplete(() => {
				Destroy(localTutorialObj);

				if (_tutorialObj == false)
					IS_BLOCKED_BY_BLOCKER = false;
			});
		}
	}

	public bool IsInForcingMatch()
	{
		return _isInForcingMatch;
	}

	public List<BoardPos> GetForceSwipePosesForTutor(string id)
    {
        return _possibleTutors[id].ForceSwipePoses;
    }

	/// <summary>
	/// True whenever NEEDED_A has a non-negative x. That covers forced steps, the 777 marker and
	/// single-position tutorials.
	/// </summary>
	public static bool IS_IN_FORCING()
    {
		return NEEDED_A.x >= 0;
	}

	/// <summary>
	/// Shows either the hand or the arrow, never both, at an ACanvas-space position. It fades in
	/// over 0.25 seconds after adelay.
	/// </summary>
	void ShowHandAtPos(Vector2 pos, float angle, bool isArrow, float adelay)
	{
		Hand.SetActive(!isArrow);
		Arrow.SetActive(isArrow);

		LeanTween.cancel(TutorHandObject);
		TutorHandObject.SetActive(true);
		TutorHandTransform.anchoredPosition = new Vector3(pos.x, pos.y, 0f);
		TutorHandTransform.eulerAngles = new Vector3(0f, 0f, angle);
		TutorHandGroup.alpha = 0f;

		LeanTween.value(TutorHandObject, 0f, 1f, 0.25f).setDelay(adelay).setOnUpdate((float val) => { TutorHandGroup.alpha = val; });
	}
	
	/// <summary>
	/// Fades the hand out and deactivates it when the fade ends. It does nothing if the hand is
	/// already inactive.
	/// </summary>
	void HideHand()
	{
		if (TutorHandObject.activeSelf == false)
			return;

		LeanTween.cancel(TutorHandObject);
		LeanTween.value(TutorHandObject, TutorHandGroup.alpha, 0f, 0.25f).setOnUpdate((float val) => { TutorHandGroup.alpha = val; }).setOnComplete(() => { TutorHandObject.SetActive(false); });
	}
	
	void HideHandForce()
    {
		LeanTween.cancel(TutorHandObject);
		TutorHandObject.SetActive(false);
	}

	/// <summary>
	/// Write-back is required because the dictionary holds struct copies. Entries already in the
	/// queue are separate copies and keep their old values.
	/// </summary>
	public void SetPosForTutorsHand(string id, Vector2 pos)
	{
		TutorPopupInfo info = _possibleTutors[id];
		info.HandPos = pos;
		_possibleTutors[id] = info;
	}
	
	public void SetPosForPopup(string id, Vector2 pos)
	{
		TutorPopupInfo info = _possibleTutors[id];
		info.Pos = pos;
		_possibleTutors[id] = info;
	}

	public void SetPosForBlockerWithHole(string id, Vector2 pos)
	{
		TutorPopupInfo info = _possibleTutors[id];
		info.BlockerWithHolePos = pos;
		_possibleTutors[id] = info;
	}

	public void SetRotationForHand(string id, float rotation)
	{
		TutorPopupInfo info = _possibleTutors[id];
		info.HandRotation = rotation;
		_possibleTutors[id] = info;
	}

	/// <summary>
	/// Defaults describe a plain, non-blocking popup shown after 0.5 seconds. ShowAtStartOfLevel is
	/// -1, which no level number from 0 upward matches after the +1 in ShowTutorPopupsAtStart.
	/// </summary>
	TutorPopupInfo CreateDefaultTutorInfo(string id)
    {
		TutorPopupInfo info;
		info.Id = id;
		info.Pos = new Vector2(0f, 0f);
		info.CloseAfterClick = false;
		info.BlockGamePlay = false;
		info.BlockerWithHole = false;
		info.BlockerWithHolePos = Vector2.zero;
		info.HideBlockerAfterTutor = true;
		info.IsHand = false;
		info.IsArrow = false;
		info.HandPos = Vector2.zero;
		info.HandRotation = 0f;
		info.ForceSwipe = false;
		info.ForceSwipePoses = null;
		info.ForceClickBooster = EBoosterType.None;
		info.FakeLevel = false;
		info.ShowAtStartOfLevel = -1;
		info.Show_QueuePanel = false;
		info.Show_BoosterSwap2 = false;
		info.Show_BoosterDestroySelected = false;
		info.Show_BoosterDestroyRandomX = false;
		info.Show_MovesPanel = false;
		info.ShowPopup = true;
		info.PopupDelay = 0.5f;
		info.ArrowDelay = 0.5f;
		info.Delay = 0;
		info.ShowClicksCatcher = false;

		return info;
	}

    /// <summary>
    /// True when an unseen FakeLevel tutorial starts at CurrentLevel+1. For example, CurrentLevel 8
    /// gives 9, which matches HAMMER_TUTOR_A until it is marked as shown.
    /// </summary>
    public bool IsNeedFakeLevel()
    {
		UserData player = Singleton<GameManager>.Instance.Player;
		int passedLevelId = Singleton<GameManager>.Instance.Player.CurrentLevel + 1;

		
		
		foreach (KeyValuePair<string, TutorPopupInfo> kvp in _possibleTutors)
		{
			TutorPopupInfo info = kvp.Value;
			if (info.FakeLevel == true && passedLevelId == info.ShowAtStartOfLevel && !player.IsTutorialShowed(info.Id))
				return true;
		}

		return false;
    }

	/// <summary>
	/// Queues every unseen tutorial whose start level equals currentLevel+1. For example, 6 gives
	/// 7, which queues STONE_TUTOR_A and STONE_TUTOR_B in dictionary enumeration order. Returns
	/// true if any of them is a forced swipe on a real level.
	/// </summary>
	public bool ShowTutorPopupsAtStart(int currentLevel)
	{
        bool isNeedToForcePipes = false;

        currentLevel++;
		UserData player = Singleton<GameManager>.Instance.Player;
		foreach (KeyValuePair<string, TutorPopupInfo> kvp in _possibleTutors)
		{
			TutorPopupInfo info = kvp.Value;
			
			if (info.ShowAtStartOfLevel == currentLevel && player.IsTutorialShowed(info.Id) == false)
            {
				if(info.ForceSwipe == true && info.FakeLevel == false)
					isNeedToForcePipes = true;

				ShowTutorPopup(info.Id);
			}
		}

		return isNeedToForcePipes;
	}

    public void SetForceSwipePosesForTutor(string tutorId, List<BoardPos> poses)
    {
        TutorPopupInfo info = _possibleTutors[tutorId];
        info.ForceSwipePoses = poses;
        _possibleTutors[tutorId] = info;
    }

	/// <summary>
	/// Registers every tutorial. Add throws on a repeated id. Entries left without
	/// ShowAtStartOfLevel appear only when ShowTutorPopup is called with their id.
	/// </summary>
	void LoadTutorsInfo()
	{
        _possibleTutors = new Dictionary<string, TutorPopupInfo>();

        // WRONG_MATCH_TUTOR has no popup panel and no swipe positions of its own.
        TutorPopupInfo info = CreateDefaultTutorInfo("WRONG_MATCH_TUTOR");

		info.Show_QueuePanel = true;
		info.ForceSwipe = true;

        info.ShowPopup = false;

        _possibleTutors.Add(info.Id, info);

        info = CreateDefaultTutorInfo("LEVEL_1_TUTOR");

        info.Show_QueuePanel = true;
        info.ForceSwipe = true;
		// One pair, so the forced swipe has a single step.
		info.ForceSwipePoses = new List<BoardPos> { new BoardPos(4, 4), new BoardPos(5, 4) };
        info.Pos = new Vector2(0f, -350f);

        info.ShowAtStartOfLevel = 1;
        info.FakeLevel = false;
        info.PopupDelay = 2.5f;
        info.ArrowDelay = 2.5f;
        info.Delay = 0.5f;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("LEVEL_2_TUTOR");

		info.Show_QueuePanel = true;
		info.ForceSwipe = true;
		info.ForceSwipePoses = new List<BoardPos> { new BoardPos(3, 4), new BoardPos(3, 5), new BoardPos(4, 4), new BoardPos(5, 4) };
		info.ShowAtStartOfLevel = 2;
		info.Pos = new Vector2(0f, -350f);

		info.PopupDelay = 2.5f;
		info.ArrowDelay = 2.5f;
		info.Delay = 0.5f;

		_possibleTutors.Add(info.Id, info);

        info = CreateDefaultTutorInfo("2_CARROTS_TUTOR");

        info.Pos = new Vector2(0f, 150f);

		info.CloseAfterClick = true;
        info.BlockGamePlay = true;

        _possibleTutors.Add(info.Id, info);

        info = CreateDefaultTutorInfo("TUNEL_TUTOR_A");

		info.Pos = new Vector2(0f, 550f);

		info.CloseAfterClick = true;
        info.BlockGamePlay = true;

        _possibleTutors.Add(info.Id, info);

        info = CreateDefaultTutorInfo("TUNEL_TUTOR_B");

        info.Pos = new Vector2(0f, -500f);

        info.ForceSwipe = true;
		// Six positions give three forced steps.
		info.ForceSwipePoses = new List<BoardPos> { new BoardPos(1, 4), new BoardPos(2, 4), new BoardPos(3, 4), new BoardPos(4, 4), new BoardPos(5, 4), new BoardPos(5, 5) };
        info.Show_QueuePanel = true;

        _possibleTutors.Add(info.Id, info);

        info = CreateDefaultTutorInfo("STONE_TUTOR_A");

        info.Pos = new Vector2(0f, 300f);

        info.CloseAfterClick = true;
        info.BlockGamePlay = true;
        info.IsArrow = true;
        info.HandPos = new Vector2(35f, -220f);
        info.HandRotation = 45f;
        info.BlockerWithHole = true;
        // World coordinates for the hole, which TryCreateBlocker copies into the mask's x and y.
        info.BlockerWithHolePos = new Vector2(0f, -1.85f);
        info.ShowAtStartOfLevel = 7;

        _possibleTutors.Add(info.Id, info);

        info = CreateDefaultTutorInfo("STONE_TUTOR_B");

        info.Pos = new Vector2(0f, 250f);
        info.ForceSwipe = true;
        info.ForceSwipePoses = new List<BoardPos> { new BoardPos(2, 1), new BoardPos(3, 1), new BoardPos(3, 0), new BoardPos(4, 0) };
        info.ShowAtStartOfLevel = 7;
        info.Show_QueuePanel = true;

        _possibleTutors.Add(info.Id, info);

        info = CreateDefaultTutorInfo("CLOUD_TUTOR_A");

        info.Pos = new Vector2(0f, -280f);

        info.CloseAfterClick = true;
        info.BlockGamePlay = true;
        info.IsArrow = true;
        info.HandPos = new Vector2(53f, 213f);
        info.HandRotation = 45f;
        info.BlockerWithHole = true;
        info.BlockerWithHolePos = new Vector2(0f, 2.63f);
        info.ShowAtStartOfLevel = 45;
        
        _possibleTutors.Add(info.Id, info);

        info = CreateDefaultTutorInfo("CLOUD_TUTOR_B");

        info.Pos = new Vector2(0f, -220f);

        info.ForceSwipe = true;
        info.ForceSwipePoses = new List<BoardPos> { new BoardPos(3, 6), new BoardPos(4, 6), new BoardPos(2, 7), new BoardPos(3, 7) };
        info.ShowAtStartOfLevel = 45;
        info.Show_QueuePanel = true;

        _possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("STUMP_TUTOR_A");

		info.Pos = new Vector2(0f, 300f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		info.IsArrow = true;
		info.HandPos = new Vector2(35f, -220f);
		info.HandRotation = 45f;
		info.BlockerWithHole = true;
		info.BlockerWithHolePos = new Vector2(0f, -1.85f);
		info.ShowAtStartOfLevel = 22;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("STUMP_TUTOR_B");

		info.Pos = new Vector2(0f, 250f);
		info.ForceSwipe = true;
		// Ten positions give five forced steps. The analytics calls apply only to LEVEL_2_TUTOR.
		info.ForceSwipePoses = new List<BoardPos> { new BoardPos(1, 1), new BoardPos(2, 1), new BoardPos(3, 1), new BoardPos(4, 1), new BoardPos(5, 0), new BoardPos(5, 1), new BoardPos(1, 0), new BoardPos(2, 0), new BoardPos(3, 0), new BoardPos(4, 0) };
		info.ShowAtStartOfLevel = 22;
		info.Show_QueuePanel = true;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("NO_MOVES_TUTOR");

		info.Pos = new Vector2(0f, 100f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("5_MOVES_TUTOR");

		info.Pos = new Vector2(0f, 47f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;

		info.Show_MovesPanel = true;

		_possibleTutors.Add(info.Id, info);

		// Popup, hand and hole positions stay at zero unless they are set through the SetPosFor
		// methods before the tutorial is shown.
		info = CreateDefaultTutorInfo("ALONE_TUTOR");

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		info.BlockerWithHole = true;

		info.IsArrow = true;
		info.HandRotation = 45f;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("HAMMER_TUTOR_A");

		info.Pos = new Vector2(0f, 200f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		info.ShowAtStartOfLevel = 9;
		info.FakeLevel = true;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("HAMMER_TUTOR_B");

		info.Pos = new Vector2(0f, 0f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		// Keeps the dimmed fader into the next tutorial of the chain instead of fading it out.
		info.HideBlockerAfterTutor = false;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("HAMMER_TUTOR_C");

		info.Pos = new Vector2(0f, 0f);

		// The hand is moved next to the DestroySelected booster by EnableDisableBoosters, so
		// HandPos is not set here.
		info.ForceClickBooster = EBoosterType.DestroySelected;
		info.Show_BoosterDestroySelected = true;
		info.BlockGamePlay = true;
		info.BlockerWithHole = false;
		info.HandRotation = -135;
		info.IsHand = true;
		info.HideBlockerAfterTutor = false;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("HAMMER_TUTOR_D");

		info.Pos = new Vector2(0f, 0f);

		info.BlockGamePlay = true;
		info.BlockerWithHole = true;
		// A single position without ForceSwipe makes ShowNext put the hand and hole on slot (5,0).
		info.ForceSwipePoses = new List<BoardPos> { new BoardPos(5, 0) };

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("SWAP_TUTOR_A");

		info.Pos = new Vector2(0f, 400f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		info.ShowAtStartOfLevel = 10;
		info.FakeLevel = true;

		_possibleTutors.Add(info.Id, info);
		info = CreateDefaultTutorInfo("SWAP_TUTOR_B");

		info.Pos = new Vector2(0f, 450f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		info.HideBlockerAfterTutor = false;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("SWAP_TUTOR_C");

		info.Pos = new Vector2(0f, 450f);

		info.ForceClickBooster = EBoosterType.Swap2;
		info.Show_BoosterSwap2 = true;
		info.BlockGamePlay = true;
		info.BlockerWithHole = false;
		info.HandRotation = -135;
		info.IsHand = true;
		info.HideBlockerAfterTutor = false;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("SWAP_TUTOR_D");

		info.Pos = new Vector2(0f, 450f);

		info.BlockGamePlay = true;
		info.BlockerWithHole = true;
		info.ForceSwipePoses = new List<BoardPos> { new BoardPos(5, 1) };
		info.HideBlockerAfterTutor = false;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("SWAP_TUTOR_E");

		info.Pos = new Vector2(0f, 450f);

		info.BlockGamePlay = true;
		info.BlockerWithHole = true;
		info.ForceSwipePoses = new List<BoardPos> { new BoardPos(5, 4) };

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("SWAP_TUTOR_F");

		info.Pos = new Vector2(0f, 350f);

		// One pair, so the forced swipe has a single step.
		List<BoardPos> poses = new List<BoardPos>();
		poses.Add(new BoardPos(5, 0));
		poses.Add(new BoardPos(5, 1));

		info.ForceSwipe = true;
		info.ForceSwipePoses = poses;
		info.Show_QueuePanel = true;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("FIREWORKS_TUTOR_A");

		info.Pos = new Vector2(0f, 200f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		info.ShowAtStartOfLevel = 11;
		info.FakeLevel = true;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("FIREWORKS_TUTOR_B");

		info.Pos = new Vector2(0f, 0f);

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		info.HideBlockerAfterTutor = false;

		_possibleTutors.Add(info.Id, info);

		info = CreateDefaultTutorInfo("FIREWORKS_TUTOR_C");

		info.Pos = new Vector2(0f, 0f);

		info.ForceClickBooster = EBoosterType.DestroyRandomX;
		info.Show_BoosterDestroyRandomX = true;
		info.BlockGamePlay = true;
		info.BlockerWithHole = false;
		info.HandRotation = -135;
		info.IsHand = true;

		// HideBlockerAfterTutor keeps its default here, so closing this tutorial fades the blocker
		// out.
		_possibleTutors.Add(info.Id, info);

		// Like ALONE_TUTOR, its positions come only from the SetPosFor methods.
		info = CreateDefaultTutorInfo("UNIVERSAL_TUTOR");

		info.CloseAfterClick = true;
		info.BlockGamePlay = true;
		info.BlockerWithHole = true;

		info.IsArrow = true;
		info.HandRotation = 45f;

		_possibleTutors.Add(info.Id, info);
	}
}
