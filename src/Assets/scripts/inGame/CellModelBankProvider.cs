/*
 * Declares a subclass of ModelBankProvider that adds no members of its own.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.scripts.inGame
{
    public class CellModelBankProvider : ModelBankProvider
    {
    }
}
