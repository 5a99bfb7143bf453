/*
 * A CellModel subtype adding one int, shuffleLockBit, which it includes in equality, hashing and
 * the JSON round trip.
 */
using Assets.modules.utils.Json;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame;

[System.Serializable]
public class WallCellModel : CellModel {

    /// <summary>
    /// The JSON key is "wallLockBit" although the property is named shuffleLockBit.
    /// </summary>
    public const string WALLLOCKBIT_FIELD_NAME = "wallLockBit";

    [ModelField( WALLLOCKBIT_FIELD_NAME )]
    public int shuffleLockBit { get; set; }

    public override bool Equals( object obj ) {
        if ( !base.Equals( obj ) ) {
            return false;
        }
        WallCellModel cOtherObj = obj as WallCellModel;
        if (cOtherObj == null) {
            return false;
        }
        return
            this.shuffleLockBit == cOtherObj.shuffleLockBit;
    }

    public override int GetHashCode() {
        // Combines the base hash with type, view, lock bit, life count and shuffleLockBit by XOR,
        // so each value flips bits and any two equal values cancel each other.
        return base.GetHashCode() ^
            GetHashCode( this.Type ) ^
            GetHashCode( this.View ) ^
            this.LockBit ^
            this.LifeCount ^
            this.shuffleLockBit;
    }

    public override JSONClass ToJson( bool saveClassType = false ) {
        JSONClass _res = base.ToJson( saveClassType );

        // Write down custom fields
        _res[ WALLLOCKBIT_FIELD_NAME ].AsInt = this.shuffleLockBit;

        return _res;
    }

    public override void FromJson( JSONClass json ) {
        base.FromJson( json );
        // Reads the extra int after the base fields, in the same order ToJson writes them.
        this.shuffleLockBit = json[ WALLLOCKBIT_FIELD_NAME ].AsInt;
    }

}
