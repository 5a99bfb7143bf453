/*
 * Describes one simulated player by id and two chance values, which are either read from JSON or
 * drawn at random for a new player.
 */
using Assets.modules.utils.Json;
using System;
using UnityEngine;

public class BotPlayerInfo
{
	public BotPlayerInfo(JSONNode p)
	{
		ID = p["id"].AsInt;
		RandomChance = p["randomChance"].AsFloat;
		AddMovesChance = p["addMovesChance"].AsFloat;
	}

	public BotPlayerInfo(int id)
	{
		ID = id;
		// UnityEngine.Random.value lies between 0 and 1 inclusive, so both chances fall in that
		// range.
		RandomChance = UnityEngine.Random.value;
		AddMovesChance = UnityEngine.Random.value;
	}

	public float RandomChance { get; set; }
	public float AddMovesChance { get; set; }

	public int ID { get; set; }

	public JSONNode ToJson()
	{
		JSONClass result = new JSONClass();
		result["id"].AsInt = ID;
		result["randomChance"].AsFloat = RandomChance;
		result["addMovesChance"].AsFloat = AddMovesChance;
		return result;
	}
}
