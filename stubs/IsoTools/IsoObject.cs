// Stand-in for IsoTools' IsoObject: an object on the iso grid with an iso position and size. The transform
// carries the ground position (so a tween of the transform moves the object on the grid too); the iso
// height is kept here. Without an IsoWorld the position is only kept.
using UnityEngine;

namespace IsoTools
{
	public class IsoObject : MonoBehaviour
	{
		[SerializeField] private Vector3 _position;
		[SerializeField] private Vector3 _size = Vector3.one;

		public IsoWorld isoWorld
		{
			get { return IsoWorld.Instance; }
		}

		public Vector3 position
		{
			get
			{
				IsoWorld world = isoWorld;
				return world == null ? _position : world.ScreenToIso(transform.position, _position.z);
			}
			set
			{
				_position = value;
				IsoWorld world = isoWorld;
				if (world == null)
					return;
				Vector2 screen = world.IsoToScreen(value);
				transform.position = new Vector3(screen.x, screen.y, transform.position.z);
			}
		}

		public float positionX
		{
			get { return position.x; }
			set { Vector3 p = position; position = new Vector3(value, p.y, p.z); }
		}

		public float positionY
		{
			get { return position.y; }
			set { Vector3 p = position; position = new Vector3(p.x, value, p.z); }
		}

		public float positionZ
		{
			get { return position.z; }
			set { Vector3 p = position; position = new Vector3(p.x, p.y, value); }
		}

		public Vector2 positionXY
		{
			get { return position; }
			set { position = new Vector3(value.x, value.y, positionZ); }
		}

		public Vector3 size
		{
			get { return _size; }
			set { _size = value; }
		}

		public float sizeX
		{
			get { return _size.x; }
			set { _size.x = value; }
		}

		public float sizeY
		{
			get { return _size.y; }
			set { _size.y = value; }
		}

		public float sizeZ
		{
			get { return _size.z; }
			set { _size.z = value; }
		}

		public Vector2 sizeXY
		{
			get { return _size; }
			set { _size = new Vector3(value.x, value.y, _size.z); }
		}
	}
}
