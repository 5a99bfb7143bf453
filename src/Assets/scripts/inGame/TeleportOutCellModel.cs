/*
 * A serializable CellModel subtype that adds no fields or behaviour of its own.
 */
using System;

namespace Assets.scripts.inGame {
    [Serializable]
    public class TeleportOutCellModel : CellModel {
    }
}
