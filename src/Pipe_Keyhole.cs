/*
 * A keyhole target that adds one to the Endless carrot count on init, and plays a sound and the
 * base hide animation when a rabbit uses it.
 */
using UnityEngine;

public class Pipe_Keyhole : SPipe
{
  public Pipe_Keyhole() {}

  public override void InitPipe (int parameter, int color, bool onstart = false)
  {
    _active              = true;
    SetValueForce(parameter);
    if (GameBoard.GameType == EGameType.Endless) {
      Singleton<GameManager>.Instance.Player.EndlessCarrotsCount++;
    }

  }

  public void PlayUseAnimation()
  {
    MusicManager.playSound ("Carrot");
    PlayHideAnimation ();
  }

}
