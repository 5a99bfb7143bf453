/*
 * Block model whose explicit parameterless constructor adds nothing beyond what BlockModel sets
 * up.
 */
using Assets.scripts.inGame;
using System;

[Serializable]
public class FireworksBoxBlockModel : BlockModel
{
    public FireworksBoxBlockModel()
    {
    }
}
