/*
 * Extends the grid object model with four block settings: a link bit, a dynamic flag, a
 * damage-bypass flag and a minimum chain length. Each setting is tied to one JSON field name, and
 * the ModelField attributes, ToJson and FromJson all use that same name. There are two ways to
 * compare blocks. Equals and GetHashCode decide which blocks count as one dictionary key in the
 * model bank, while EqualsBlockModel compares selected fields under an optional mask. Virtual
 * properties let derived block kinds change burst, shuffle and damage behaviour.
 */
using Assets.modules.utils.Json;
using System;
using UnityEngine;
using Assets.Modules.utils.TypeUtils;
using Assets.Scripts.Utils.MVVMUtils;
using Debug = UnityEngine.Debug;

namespace Assets.scripts.inGame 
{
    [Serializable]
    public class BlockModel : GridObjectModel
    {  
		public BlockModel()
		{
            // Type and View start as empty strings, so View-based checks such as
            // IsCatchTargetBlockModel work on a model that has not been loaded yet.
            Type = View = string.Empty;
		}

        /// <summary>
        /// IsBasicColored matches View against these exact, case-sensitive strings; adding a colour
        /// view means adding it here.
        /// </summary>
        [NonSerialized] public static string[] BASIC_COLORED_VIEWS = new[] { "redBlock", "blueBlock", "greenBlock", "yellowBlock", "purpleBlock" , "cyanBlock", "blackBlock"};

        public const string LINK_BIT_FIELD_NAME = "linkBit";
        public const string DYNAMIC_FIELD_NAME = "dynamic";
        public const string DAMAGEBYPASS_FIELD_NAME = "damageBypass";
        public const string MINBLOCKINBLOCKCHAIN_FIELD_NAME = "minBlockInBlockChain";

        [ModelField(LINK_BIT_FIELD_NAME)]
        public int LinkBit { get; set; }
        [ModelField(DYNAMIC_FIELD_NAME)]
        public bool Dynamic { get; set; }
        [ModelField(DAMAGEBYPASS_FIELD_NAME)]
        public bool DamageByPass { get; set; }
        [ModelField(MINBLOCKINBLOCKCHAIN_FIELD_NAME)]
        public int MinBlockInMatch3 { get; set; }

        public virtual bool IsDamageOnNearBurst { get { return false; } }

        public virtual bool UnShufflable { get { return false; } }

		/// <summary>
		/// A block can be damaged only while LifeCount is positive; zero or a negative count makes
		/// it undamageable.
		/// </summary>
		public virtual bool IsDamagable { get { return LifeCount > 0; } }

        /// <summary>
        /// Тип урона, с которым разбивается блок рядом от взрыва
        /// </summary>
		public virtual int nearBurstDamageType => 17;

        /// <summary>
        /// A prefix match, so any view starting with "jb_thing" counts, whatever follows it.
        /// </summary>
        public bool IsCatchTargetBlockModel { get { return View.StartsWith("jb_thing"); } }

        /// <summary>
        /// Base equality (BaseModel fields plus Type, View, LifeCount) runs first, then the three
        /// flags. MinBlockInMatch3 is not compared, so two models that differ only in it are the
        /// same key in a model bank.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;
            BlockModel other = obj as BlockModel;

            if (other == null) return false;

            return Dynamic == other.Dynamic && DamageByPass == other.DamageByPass && LinkBit == other.LinkBit;
        }

        /// <summary>
        /// Uses the same fields as Equals, so equal models hash alike; bools add 1 or 0 into the
        /// XOR, e.g. LinkBit 2 with Dynamic true gives base ^ 2 ^ 1.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode()
                      ^ LinkBit
                      ^ Convert.ToInt32(Dynamic)
                      ^ Convert.ToInt32(DamageByPass);
        }

        public bool EqualsBlockModel(BlockModel blockModel, BlockModelComparsionMask mask = null)
        {
            return EqualsBlockModel(this, blockModel, mask);
        }

        /// <summary>
        /// Throws when b1 is null, returns false when b2 is null, and returns true for the same
        /// instance. A null mask compares every field; a mask flag set to false skips that field.
        /// Unlike Equals, this compares LifeCount and MinBlockInMatch3, and it ignores BaseModel
        /// fields such as Id.
        /// </summary>
        public static bool EqualsBlockModel(BlockModel b1, BlockModel b2, BlockModelComparsionMask mask)
        {
            if (b1 == null)
                throw new ArgumentNullException();
            if (b2 == null)
                return false;
            if (ReferenceEquals(b1, b2))
                return true;

            // Type is compared whatever the mask says, so a mask can never match blocks of
            // different types.
            if (!string.Equals(b1.Type, b2.Type))
                return false;

            if (mask == null || mask.LinkBit)
                if (b1.LinkBit != b2.LinkBit)
                    return false;

            if (mask == null || mask.MinBlockInMatch3)
                if (b1.MinBlockInMatch3 != b2.MinBlockInMatch3)
                    return false;

            if (mask == null || mask.Dynamic)
                if (b1.Dynamic != b2.Dynamic)
                    return false;

            if (mask == null || mask.LifeCount)
                if (b1.LifeCount != b2.LifeCount)
                    return false;

            if (mask == null || mask.DamageByPass)
                if (b1.DamageByPass != b2.DamageByPass)
                    return false;

            if (mask == null || mask.View)
                if (!string.Equals(b1.View, b2.View))
                    return false;

            return true;
        }

        /// <summary>
        /// Returns true if BlockModel's view is a basic colored block's view(not diff, not tnt and etc).
        /// </summary>
        public bool IsBasicColored()
        {
            // A linear scan of the colour list; a null View simply matches nothing.
            foreach(string view in BASIC_COLORED_VIEWS)
                if (View == view) return true;

            return false;
        }

        public override JSONClass ToJson(bool saveClassType = false)
	    {
            // The base class writes Type, View and LifeCount first, and these block fields are
            // added to the same JSON object.
            var json = base.ToJson(saveClassType);
	        json[DAMAGEBYPASS_FIELD_NAME].AsBool = DamageByPass;
            json[DYNAMIC_FIELD_NAME].AsBool = Dynamic;
            json[LINK_BIT_FIELD_NAME].AsInt = LinkBit;
            json[MINBLOCKINBLOCKCHAIN_FIELD_NAME].AsInt = MinBlockInMatch3;

            return json;
	    }

        public override void FromJson(JSONClass json)
        {
            base.FromJson(json);
            // The base fields are read first, using the same constants as ToJson, so a saved block
            // loads back with the same values.
            DamageByPass = json[DAMAGEBYPASS_FIELD_NAME].AsBool;
            Dynamic = json[DYNAMIC_FIELD_NAME].AsBool;
            LinkBit = json[LINK_BIT_FIELD_NAME].AsInt;
            MinBlockInMatch3 = json[MINBLOCKINBLOCKCHAIN_FIELD_NAME].AsInt;
        }
	}
}
