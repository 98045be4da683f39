/*
 * A board hole that on init only stores its color and parameter and otherwise keeps SPipe's
 * behavior.
 */
using UnityEngine;

public class Pipe_Hole : SPipe
{
  public Pipe_Hole() {}

  public override void InitPipe (int parameter, int color, bool onstart = false)
  {
    AColor = color;
    Param  = parameter;
  }
  
}
