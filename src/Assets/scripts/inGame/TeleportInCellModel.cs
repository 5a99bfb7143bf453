/*
 * Extends CellModel with a column and row pair that it includes in equality, hashing and the JSON
 * round trip; each override calls the base version first and then handles the two extra ints under
 * their own keys.
 */
using Assets.modules.utils.Json;
using System;

namespace Assets.scripts.inGame {
    [Serializable]
    public class TeleportInCellModel : CellModel {

        public const string TELEPORTOUTCOLUMN_FIELD_NAME = "teleportOutColumn";
        public const string TELEPORTOUTROW_FIELD_NAME = "teleportOutRow";

        [ModelField( TELEPORTOUTCOLUMN_FIELD_NAME )]
        public int TeleportOutColumn { get; set; }

        [ModelField( TELEPORTOUTROW_FIELD_NAME )]
        public int TeleportOutRow { get; set; }

        /// <summary>
        /// Base equality must pass first; the cast then rejects any object that is not this type
        /// before the two coordinates are compared.
        /// </summary>
        public override bool Equals( object obj ) {
            if ( !base.Equals( obj ) ) {
                return false;
            }
            TeleportInCellModel cOtherObj = obj as TeleportInCellModel;
            if ( cOtherObj == null ) {
                return false;
            }
            return this.TeleportOutColumn == cOtherObj.TeleportOutColumn && this.TeleportOutRow == cOtherObj.TeleportOutRow;
        }
        public override int GetHashCode() {
            // XOR ignores which value is the column and which is the row: column 2 with row 5 and
            // column 5 with row 2 both fold 2 ^ 5 = 7 into the base hash.
            return base.GetHashCode() ^ this.TeleportOutColumn ^ this.TeleportOutRow;
        }

        public override JSONClass ToJson( bool saveClassType = false ) {
            JSONClass _res = base.ToJson( saveClassType );
            _res[ TELEPORTOUTCOLUMN_FIELD_NAME ].AsInt = this.TeleportOutColumn;
            _res[ TELEPORTOUTROW_FIELD_NAME ].AsInt = this.TeleportOutRow;
            return _res;
        }
        public override void FromJson( JSONClass json ) {
            base.FromJson( json );
            this.TeleportOutColumn = json[ TELEPORTOUTCOLUMN_FIELD_NAME ].AsInt;
            this.TeleportOutRow = json[ TELEPORTOUTROW_FIELD_NAME ].AsInt;
        }
    }
}
