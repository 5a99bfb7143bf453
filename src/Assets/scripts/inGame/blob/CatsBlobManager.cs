/*
 * Declares a BlobManager subclass that adds no members or behaviour.
 */
using UnityEngine;

namespace Assets.scripts.inGame.blob
{
  public class CatsBlobManager : BlobManager
  {
  }
}
