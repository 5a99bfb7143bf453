/*
 * Declares an empty subclass of IsoLocation that adds no members.
 */
using UnityEngine;

namespace Assets.Scripts.Lobby
{
	public class IsoLocationsHead : IsoLocation
	{
	}
}
