/*
 * Block subtype that declares nothing beyond what Block provides.
 */
using UnityEngine;

public class PlagueBlock : Block
{

}
