/*
 * Block subtype with no members of its own beyond Block.
 */
using UnityEngine;

public class FireflyBlock : Block
{

}
