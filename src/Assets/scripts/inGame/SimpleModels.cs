/*
 * Defines the block model types. Most of them are empty subclasses that differ only by type. Two
 * override one BlockModel flag each, and StingrayBlockModel adds a timeout that is saved to and
 * loaded from JSON and counted in equality and hashing.
 */
using Assets.modules.utils.Json;
using System;

namespace Assets.scripts.inGame
{
	[Serializable]
	public class DamageOnNearBurstBlockModel : BlockModel
	{
		/// <summary>
		/// Every subclass inherits true, including StingrayBlockModel and RockBlockModel.
		/// </summary>
		public override bool IsDamageOnNearBurst => true;
	}

    [Serializable]
    public class UnShufflableBlockModel : BlockModel
    {
        public override bool UnShufflable => true;
    }

    [Serializable]
    public class CellGeneratorBlockModel : BlockModel
    {
    }

    [Serializable]
	public class FireworkBlockModel : BombBlockModel
	{
	}

	[Serializable]
	public class BigBombBlockModel : BombBlockModel
	{
	}

	[Serializable]
	public class TntBombBlockModel : BombBlockModel
	{
	}

	[Serializable]
	public class BigTntBombBlockModel : BombBlockModel
	{
	}

	[Serializable]
	public class MulticolorBlockModel : BlockModel
	{
	}

	[Serializable]
	public class CrabBlockModel : MovableBlockModel
	{
	}

	[Serializable]
	public class StingrayBlockModel : DamageOnNearBurstBlockModel
	{
		public const string TIMEOUT_FIELD_NAME = "timeout";

        public StingrayBlockModel()
        {            
        }

        [ModelField(TIMEOUT_FIELD_NAME)]
		public int Timeout { get; set; }

		/// <summary>
		/// Two stingrays are equal only when the base comparison passes and their timeouts match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}
			var other = obj as StingrayBlockModel;
			if (other == null)
			{
				return false;
			}
			return this.Timeout == other.Timeout;
		}

		public override int GetHashCode()
		{
			// The timeout is XORed into the base hash, so a timeout of 0 leaves the base hash
			// unchanged.
			return base.GetHashCode() ^ this.Timeout;
		}

		public override void FromJson(JSONClass json)
		{
			base.FromJson(json);
			// Base fields are read first, then the timeout from the "timeout" key.
			Timeout = json[TIMEOUT_FIELD_NAME].AsInt;
		}

		public override JSONClass ToJson(bool saveClassType = false)
		{
			JSONClass json = base.ToJson(saveClassType);
			// The timeout is added to whatever the base JSON contains, so the saveClassType choice
			// still applies.
			json[TIMEOUT_FIELD_NAME].AsInt = this.Timeout;
			return json;
		}
	}

	[Serializable]
	public class LampBlockModel : BlockModel
	{
	}

	[Serializable]
	public class ClimberBlockModel : MovableBlockModel
	{
	}
}
