/*
 * Block subtype that adds no members of its own to Block.
 */
using UnityEngine;

public class PlagueEmitterBlock : Block
{

}
