/*
 * Drives the rabbit's animator from animation-end events. On each finished jump it lowers
 * JumpCounter and triggers Jump again until the counter reaches zero, which is the value
 * Pipe_Key's coroutines wait for. It also picks the next idle and joy-idle variants at random.
 * OnAnimatorMove applies only the horizontal part of root motion.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RabbitController : MonoBehaviour 
{
  [SerializeField] private Animator                     _animator;
  [SerializeField] private Transform                    _transform;

  private Vector3                                       _newPosition;
  private int                                           _jumpCount;

  private void Start () 
  {
  }

  /// <summary>
  /// Only the x of the animator's root-motion delta is added; its y and z are dropped.
  /// </summary>
  private void OnAnimatorMove () 
  {
    if (_animator) {
      _newPosition          = _transform.position;
      _newPosition.x       += _animator.deltaPosition.x * 1f;
      _transform.position   = _newPosition;
    }
  }

  public void OnEndAnimation (string animationName) 
  {
    if (animationName == "Rabbit_Jump") {
      // E.g. at 6 the counter becomes 5 and Jump fires again; at 1 it becomes 0, no trigger fires,
      // and the waiting loop in Pipe_Key ends.
      _jumpCount = _animator.GetInteger ("JumpCounter") - 1;
      _animator.SetInteger ("JumpCounter", _jumpCount);
      if (_jumpCount > 0) _animator.SetTrigger ("Jump");
    } else if (animationName == "Rabbit_Idle1") {
      // After Idle1 or Idle3 ends, IdleType returns to 0.
      _animator.SetInteger ("IdleType", 0);
    } else if (animationName == "Rabbit_Idle3") {
      _animator.SetInteger ("IdleType", 0);
    } else if (animationName == "Rabbit_Idle2") {
      float chance = UnityEngine.Random.Range(0f, 1f);
      // After Idle2 there is a 30% chance of queueing idle type 3; otherwise IdleType is left
      // unchanged.
      if (chance <= 0.3f) {
        _animator.SetInteger ("IdleType", 3);
      }
    } else if (animationName == "Rabbit_Joy_Idle_1") {
      float play = UnityEngine.Random.Range (0f, 1f);
      // Each joy idle picks one of the other two variants at even odds, so the same variant is not
      // chosen twice in a row.
      if (play <= 0.5f) {
        _animator.SetInteger ("JoyIdleType", 2);
      } else {
        _animator.SetInteger ("JoyIdleType", 3);
      }
    } else if (animationName == "Rabbit_Joy_Idle_2") {
      float play = UnityEngine.Random.Range (0f, 1f);
      if (play <= 0.5f) {
        _animator.SetInteger ("JoyIdleType", 1);
      } else {
        _animator.SetInteger ("JoyIdleType", 3);
      }
    } else if (animationName == "Rabbit_Joy_Idle_3") {
      float play = UnityEngine.Random.Range (0f, 1f);
      if (play <= 0.5f) {
        _animator.SetInteger ("JoyIdleType", 1);
      } else {
        _animator.SetInteger ("JoyIdleType", 2);
      }
    } else if (animationName == "Rabbit_Joy" || animationName == "Rabbit_Joy_2") {
      // The integer overload of Range excludes its upper bound, so type is 1, 2 or 3.
      int type = UnityEngine.Random.Range (1, 4);
      _animator.SetInteger ("JoyIdleType", type);
    }
  }
  
  public void PlayJumpSound()
  {
    MusicManager.playSound ("Jump");
  }

}
