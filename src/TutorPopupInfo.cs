/*
 * Tutorial popup settings: position, forced swipe cells, hand or arrow pointer, blocker with a
 * hole, a booster to click, panels to show, and several delays.
 */
using System.Collections.Generic;
using UnityEngine;
using MELDENEX;

public struct TutorPopupInfo
{
    public string Id;
    public Vector2 Pos;
    public bool ForceSwipe;
    /// <summary>
    /// As a reference field inside a struct, this list is null unless assigned, including in
    /// default(TutorPopupInfo).
    /// </summary>
    public List<BoardPos> ForceSwipePoses;
    public bool CloseAfterClick;
    public bool BlockGamePlay;
    public bool BlockerWithHole;
    public Vector2 BlockerWithHolePos;
    public bool HideBlockerAfterTutor;
    public bool IsHand;
    public bool IsArrow;
    public Vector2 HandPos;
    public float HandRotation;
    public EBoosterType ForceClickBooster;
    public bool FakeLevel;
    public int ShowAtStartOfLevel;
    public bool Show_QueuePanel;
    public bool Show_BoosterSwap2;
    public bool Show_BoosterDestroySelected;
    public bool Show_BoosterDestroyRandomX;
    public bool Show_MovesPanel;
    public bool ShowPopup;
    public float PopupDelay;
    public float ArrowDelay;
    public float Delay;
    public bool ShowClicksCatcher;
}
