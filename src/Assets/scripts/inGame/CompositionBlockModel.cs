/*
 * Block model holding four int lists (trigger columns, trigger rows, trigger blocks, max damage
 * per block) and a one-damage-per-step flag. It adds these to the base's equality, hashing,
 * cloning and JSON conversion. The constructor, Clone and FromJson each assign new lists, so the
 * lists are never shared between instances made by Clone or FromJson.
 */
using System.Collections.Generic;

using Assets.modules.utils.Json;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame {

    [System.Serializable]
    public class CompositionBlockModel : BlockModel {

		/// <summary>
		/// These keys serve both as ModelField names and as JSON keys in FromJson and ToJson.
		/// </summary>
		public const string 	TRIGGERBLOCKSCOL_FIELD_NAME		= "triggerBlocksCol";
		public const string 	TRIGGERBLOCKSROW_FIELD_NAME		= "triggerBlocksRow";
		public const string 	TRIGGERBLOCKS_FIELD_NAME		= "triggerBlocks";
        public const string 	MAXDAMAGEPERBLOCK_FIELD_NAME = "maxDamagePerBlock";
        public const string 	ISONEDAMAGEPERSTEP_FIELD_NAME = "isOneDamagePerStep";

        /// <summary>
        /// All four lists start empty rather than null, so Equals, GetHashCode, Clone and ToJson
        /// can read them on a freshly constructed model.
        /// </summary>
        public CompositionBlockModel() 
		{
			TriggerBlocksColumns 	= new List<int>();
			TriggerBlocksRows 		= new List<int>();
			TriggerBlocks 			= new List<int>();
            MaxDamagePerBlock = new List<int>();
        }

		[ModelField( TRIGGERBLOCKSCOL_FIELD_NAME )]
		public List<int> 	TriggerBlocksColumns { get; set; }

		[ModelField( TRIGGERBLOCKSROW_FIELD_NAME )]
		public List<int> 	TriggerBlocksRows { get; set; }

		[ModelField( TRIGGERBLOCKS_FIELD_NAME )]
		public List<int> 	TriggerBlocks { get; set; }

		[ModelField( MAXDAMAGEPERBLOCK_FIELD_NAME )]
		public List<int> MaxDamagePerBlock { get; set; }


        [ModelField( ISONEDAMAGEPERSTEP_FIELD_NAME )]
		public virtual bool IsOneDamagePerStep { get; set; }

        /// <summary>
        /// The base comparison runs first, and any mismatch there ends the check.
        /// </summary>
        public override bool Equals( object obj )
		{
			if( !base.Equals(obj) )
			{
				return false;
			}

			CompositionBlockModel  other = obj as CompositionBlockModel ;

			if( other == null )
			{
				return false;
			}

			// Lists are compared as sets, so order and duplicates are ignored. For example, [1, 2,
			// 2] equals [2, 1].
			HashSet<int> setA	= new HashSet<int>(TriggerBlocksColumns);
			HashSet<int> setB	= new HashSet<int>(other.TriggerBlocksColumns);

			if (!setA.SetEquals( setB ) )
            {
                return false;
			}

            // The same two sets are cleared and refilled for each following list instead of being
            // allocated again.
            setA.Clear();
            setA.UnionWith(TriggerBlocksRows);
            setB.Clear();
            setB.UnionWith(other.TriggerBlocksRows);
            if (!setA.SetEquals(setB))
            {
                return false;
            }

            setA.Clear();
            setA.UnionWith(TriggerBlocks);
            setB.Clear();
            setB.UnionWith(other.TriggerBlocks);
            if (!setA.SetEquals(setB))
            {
                return false;
            }

            setA.Clear();
            setA.UnionWith(MaxDamagePerBlock);
            setB.Clear();
            setB.UnionWith(other.MaxDamagePerBlock);
            if (!setA.SetEquals(setB))
            {
                return false;
            }

            if (IsOneDamagePerStep != other.IsOneDamagePerStep)
            {
                return false;
            }

            return true;
		}

		public override int GetHashCode()
		{
			// Combines the base hash with element hashes of the four lists and the flag by XOR.
			return base.GetHashCode() ^ 
                TriggerBlocksColumns.GetElementsHashCode() ^ TriggerBlocksRows.GetElementsHashCode() ^ TriggerBlocks.GetElementsHashCode() ^ MaxDamagePerBlock.GetElementsHashCode() ^
                IsOneDamagePerStep.GetHashCode();
        }

		public override object Clone ()
		{
			// The lists are copied after the base clone, so editing a clone's list leaves the
			// source untouched.
			CompositionBlockModel newModel 	= (CompositionBlockModel)base.Clone();

			newModel.TriggerBlocksColumns 	= new List<int>(TriggerBlocksColumns);
			newModel.TriggerBlocksRows 		= new List<int>(TriggerBlocksRows);
			newModel.TriggerBlocks 			= new List<int>(TriggerBlocks);
			newModel.MaxDamagePerBlock 		= new List<int>(MaxDamagePerBlock);

			return newModel;
		}

		public override void FromJson( JSONClass json )
		{
			base.FromJson(json);
			
			// Each list is rebuilt from its JSON array, with every element read as an int.
			JSONArray triggerBlocksColumnArray 	= json[TRIGGERBLOCKSCOL_FIELD_NAME].AsArray;
			TriggerBlocksColumns 				= new List<int>();
			for (var i = 0; i < triggerBlocksColumnArray.Count; i++)
			{
				TriggerBlocksColumns.Add(triggerBlocksColumnArray[i].AsInt);
			}
			
			JSONArray triggerBlocksRowArray 	= json[TRIGGERBLOCKSROW_FIELD_NAME].AsArray;
			TriggerBlocksRows 					= new List<int>();
			for (var i = 0; i < triggerBlocksRowArray.Count; i++)
			{
				TriggerBlocksRows.Add(triggerBlocksRowArray[i].AsInt);
			}
			
			JSONArray triggerBlocksArray 	= json[TRIGGERBLOCKS_FIELD_NAME].AsArray;
			TriggerBlocks 					= new List<int>();
			for (var i = 0; i < triggerBlocksArray.Count; i++)
			{
				TriggerBlocks.Add(triggerBlocksArray[i].AsInt);
			}

            JSONArray maxDamagePerBlocksArray = json[MAXDAMAGEPERBLOCK_FIELD_NAME].AsArray;
            MaxDamagePerBlock = new List<int>();
            for (var i = 0; i < maxDamagePerBlocksArray.Count; i++)
            {
                MaxDamagePerBlock.Add(maxDamagePerBlocksArray[i].AsInt);
            }

            // Read after the base fields, so it overrides any value the base set for this key.
            IsOneDamagePerStep = json[ISONEDAMAGEPERSTEP_FIELD_NAME].AsBool;
        }

		public override JSONClass ToJson(bool saveClassType = false)
		{
			JSONClass jsonData 								= base.ToJson(saveClassType); 
			
			JSONArray triggerBlocksColumnArray 				= new JSONArray();
			for (var i = 0; i < TriggerBlocksColumns.Count; i++)
			{
				// Numbers are written as strings and read back through AsInt in FromJson.
				triggerBlocksColumnArray.Add(TriggerBlocksColumns[i].ToString());
			}
			jsonData[TRIGGERBLOCKSCOL_FIELD_NAME] 			= triggerBlocksColumnArray;
			
			JSONArray triggerBlocksRowArray 				= new JSONArray();
			for (var i = 0; i < TriggerBlocksRows.Count; i++)
			{
				triggerBlocksRowArray.Add(TriggerBlocksRows[i].ToString());
			}
			jsonData[TRIGGERBLOCKSROW_FIELD_NAME] 			= triggerBlocksRowArray;
			
			JSONArray triggerBlocksArray 					= new JSONArray();
			for (var i = 0; i < TriggerBlocks.Count; i++)
			{
				triggerBlocksArray.Add(TriggerBlocks[i].ToString());
			}
			jsonData[TRIGGERBLOCKS_FIELD_NAME] 				= triggerBlocksArray;

            JSONArray maxDamagePerBlocksArray = new JSONArray();
            for (var i = 0; i < MaxDamagePerBlock.Count; i++)
            {
                maxDamagePerBlocksArray.Add(MaxDamagePerBlock[i].ToString());
            }
            jsonData[MAXDAMAGEPERBLOCK_FIELD_NAME] 			= maxDamagePerBlocksArray;

            jsonData[ISONEDAMAGEPERSTEP_FIELD_NAME].AsBool = IsOneDamagePerStep;

            return jsonData;
        }
	}
}
