/*
 * Body states Idle, Running and Jumping with explicit values 0 to 2; Idle is the default.
 */
using UnityEngine;

namespace Spine.Unity.Examples
{
  public enum SpineBeginnerBodyState
  {
    Idle = 0,
    Running = 1,
    Jumping = 2,
  }
}
