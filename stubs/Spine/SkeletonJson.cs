// Stand-in for the Spine runtime's SkeletonJson: reads skeleton data exported as JSON (the 3.6 layout)
// through src/Spine/Json.cs: bones, slots, path constraints, skins with the attachments the loader gives,
// events, and animations with bone rotate/translate/scale, slot attachment, path position/spacing and event
// timelines. Other timeline kinds (colour, shear, deform, IK, draw order) are not read.
using System;
using System.Collections.Generic;
using System.IO;

namespace Spine {
	public class SkeletonJson {
		private readonly AttachmentLoader attachmentLoader;

		public float Scale { get; set; }

		public SkeletonJson (AttachmentLoader attachmentLoader) {
			if (attachmentLoader == null) throw new ArgumentNullException("attachmentLoader", "attachmentLoader cannot be null.");
			this.attachmentLoader = attachmentLoader;
			Scale = 1;
		}

		public SkeletonData ReadSkeletonData (TextReader reader) {
			if (reader == null) throw new ArgumentNullException("reader", "reader cannot be null.");
			var root = Json.Deserialize(reader) as Dictionary<string, object>;
			if (root == null) throw new Exception("Invalid JSON.");
			float scale = Scale;
			var data = new SkeletonData();

			foreach (Dictionary<string, object> boneMap in List(root, "bones")) {
				BoneData parent = null;
				if (boneMap.ContainsKey("parent")) {
					parent = data.FindBone((string)boneMap["parent"]);
					if (parent == null) throw new Exception("Parent bone not found: " + boneMap["parent"]);
				}
				var bone = new BoneData(data.bones.Count, (string)boneMap["name"], parent);
				bone.length = Float(boneMap, "length", 0) * scale;
				bone.x = Float(boneMap, "x", 0) * scale;
				bone.y = Float(boneMap, "y", 0) * scale;
				bone.rotation = Float(boneMap, "rotation", 0);
				bone.scaleX = Float(boneMap, "scaleX", 1);
				bone.scaleY = Float(boneMap, "scaleY", 1);
				// Bone shear, transform mode and colour are not read here, unlike the Spine
				// runtime, which reads them for each bone.
				data.bones.Add(bone);
			}

			foreach (Dictionary<string, object> slotMap in List(root, "slots")) {
				string boneName = (string)slotMap["bone"];
				BoneData boneData = data.FindBone(boneName);
				if (boneData == null) throw new Exception("Slot bone not found: " + boneName);
				var slot = new SlotData(data.slots.Count, (string)slotMap["name"], boneData);
				// Slot colour, dark colour and blend mode are skipped here; the Spine runtime
				// reads them.
				slot.attachmentName = String(slotMap, "attachment", null);
				data.slots.Add(slot);
			}

			foreach (Dictionary<string, object> constraintMap in List(root, "path")) {
				// Only name, position and spacing are kept here; the Spine runtime also reads the
				// constrained bones, target slot, rotate mode and mixes.
				var constraint = new PathConstraintData((string)constraintMap["name"]);
				var positionMode = (PositionMode)Enum.Parse(typeof(PositionMode), String(constraintMap, "positionMode", "percent"), true);
				var spacingMode = (SpacingMode)Enum.Parse(typeof(SpacingMode), String(constraintMap, "spacingMode", "length"), true);
				constraint.position = Float(constraintMap, "position", 0) * (positionMode == PositionMode.Fixed ? scale : 1);
				constraint.spacing = Float(constraintMap, "spacing", 0) * (spacingMode == SpacingMode.Length || spacingMode == SpacingMode.Fixed ? scale : 1);
				data.pathConstraints.Add(constraint);
			}

			foreach (var skinEntry in Map(root, "skins")) {
				var skin = new Skin(skinEntry.Key);
				foreach (var slotEntry in (Dictionary<string, object>)skinEntry.Value) {
					int slotIndex = FindSlot(data, slotEntry.Key).index;
					foreach (var attachmentEntry in (Dictionary<string, object>)slotEntry.Value) {
						Attachment attachment = ReadAttachment((Dictionary<string, object>)attachmentEntry.Value, skin, attachmentEntry.Key, data);
						if (attachment != null) skin.AddAttachment(slotIndex, attachmentEntry.Key, attachment);
					}
				}
				data.skins.Add(skin);
				if (skin.name == "default") data.defaultSkin = skin;
			}

			foreach (var eventEntry in Map(root, "events")) {
				var eventMap = (Dictionary<string, object>)eventEntry.Value;
				var eventData = new EventData(eventEntry.Key);
				eventData.Int = (int)Float(eventMap, "int", 0);
				eventData.Float = Float(eventMap, "float", 0);
				eventData.String = String(eventMap, "string", string.Empty);
				data.events.Add(eventData);
			}

			foreach (var animationEntry in Map(root, "animations"))
				data.animations.Add(ReadAnimation(animationEntry.Key, (Dictionary<string, object>)animationEntry.Value, data));

			return data;
		}

		private Attachment ReadAttachment (Dictionary<string, object> map, Skin skin, string name, SkeletonData data) {
			name = String(map, "name", name);
			string path = String(map, "path", name);
			// A type not listed in this switch gives no attachment here, and the match is
			// case-sensitive; the Spine runtime parses the type as an enum, ignoring case, and
			// throws on an unknown one.
			switch (String(map, "type", "region")) {
			case "region":
				RegionAttachment region = attachmentLoader.NewRegionAttachment(skin, name, path);
				if (region == null) return null;
				region.Path = path;
				// Only rotation is read for a region here; the Spine runtime also reads offset,
				// scale, size and colour and computes the region's offsets.
				region.Rotation = Float(map, "rotation", 0);
				return region;
			case "mesh":
			// A linked mesh becomes a standalone mesh here; the Spine runtime links it to its
			// parent mesh once the skins are read.
			case "linkedmesh":
				MeshAttachment mesh = attachmentLoader.NewMeshAttachment(skin, name, path);
				if (mesh == null) return null;
				mesh.Path = path;
				return mesh;
			case "boundingbox":
				// No vertices, lengths or point transform are read for these kinds here, unlike in
				// the Spine runtime.
				return attachmentLoader.NewBoundingBoxAttachment(skin, name);
			case "path":
				return attachmentLoader.NewPathAttachment(skin, name);
			case "point":
				return attachmentLoader.NewPointAttachment(skin, name);
			case "clipping":
				ClippingAttachment clip = attachmentLoader.NewClippingAttachment(skin, name);
				if (clip == null) return null;
				string end = String(map, "end", null);
				if (end != null) clip.EndSlot = FindSlot(data, end);
				return clip;
			}
			return null;
		}

		private Animation ReadAnimation (string name, Dictionary<string, object> map, SkeletonData data) {
			var timelines = new ExposedList<Timeline>();
			float scale = Scale;
			float duration = 0;

			foreach (var slotEntry in Map(map, "slots")) {
				int slotIndex = FindSlot(data, slotEntry.Key).index;
				foreach (var timelineEntry in (Dictionary<string, object>)slotEntry.Value) {
					if (timelineEntry.Key != "attachment") continue;
					var values = (List<object>)timelineEntry.Value;
					var timeline = new AttachmentTimeline(values.Count);
					timeline.slotIndex = slotIndex;
					for (int i = 0; i < values.Count; i++) {
						var valueMap = (Dictionary<string, object>)values[i];
						timeline.SetFrame(i, Float(valueMap, "time", 0), String(valueMap, "name", null));
					}
					timelines.Add(timeline);
					duration = Math.Max(duration, timeline.frames[values.Count - 1]);
				}
			}

			foreach (var boneEntry in Map(map, "bones")) {
				BoneData bone = data.FindBone(boneEntry.Key);
				if (bone == null) throw new Exception("Bone not found: " + boneEntry.Key);
				foreach (var timelineEntry in (Dictionary<string, object>)boneEntry.Value) {
					var values = (List<object>)timelineEntry.Value;
					CurveTimeline timeline;
					float[] frames;
					if (timelineEntry.Key == "rotate") {
						var rotate = new RotateTimeline(values.Count);
						rotate.boneIndex = bone.index;
						for (int i = 0; i < values.Count; i++) {
							var valueMap = (Dictionary<string, object>)values[i];
							rotate.SetFrame(i, Float(valueMap, "time", 0), Float(valueMap, "angle", 0));
							ReadCurve(valueMap, rotate, i, values.Count);
						}
						timeline = rotate;
						frames = rotate.frames;
					} else if (timelineEntry.Key == "translate" || timelineEntry.Key == "scale") {
						bool isScale = timelineEntry.Key == "scale";
						TranslateTimeline translate = isScale ? new ScaleTimeline(values.Count) : new TranslateTimeline(values.Count);
						translate.boneIndex = bone.index;
						float valueScale = isScale ? 1 : scale, fallback = isScale ? 1 : 0;
						for (int i = 0; i < values.Count; i++) {
							var valueMap = (Dictionary<string, object>)values[i];
							translate.SetFrame(i, Float(valueMap, "time", 0), Float(valueMap, "x", fallback) * valueScale, Float(valueMap, "y", fallback) * valueScale);
							ReadCurve(valueMap, translate, i, values.Count);
						}
						timeline = translate;
						frames = translate.frames;
					} else
						continue;
					timelines.Add(timeline);
					// The last key's time.
					duration = Math.Max(duration, frames[frames.Length - frames.Length / values.Count]);
				}
			}

			foreach (var constraintEntry in Map(map, "paths")) {
				PathConstraintData constraint = data.FindPathConstraint(constraintEntry.Key);
				if (constraint == null) throw new Exception("Path constraint not found: " + constraintEntry.Key);
				int index = Array.IndexOf(data.pathConstraints.Items, constraint);
				foreach (var timelineEntry in (Dictionary<string, object>)constraintEntry.Value) {
					string key = timelineEntry.Key;
					// A "mix" timeline is skipped here; the Spine runtime reads it too.
					if (key != "position" && key != "spacing") continue;
					var values = (List<object>)timelineEntry.Value;
					PathConstraintPositionTimeline timeline = key == "spacing" ? new PathConstraintSpacingTimeline(values.Count) : new PathConstraintPositionTimeline(values.Count);
					timeline.pathConstraintIndex = index;
					for (int i = 0; i < values.Count; i++) {
						var valueMap = (Dictionary<string, object>)values[i];
						// Keys are not multiplied by Scale here; the Spine runtime scales them by
						// the same position and spacing modes as the constraint's setup values.
						timeline.SetFrame(i, Float(valueMap, "time", 0), Float(valueMap, key, 0));
						ReadCurve(valueMap, timeline, i, values.Count);
					}
					timelines.Add(timeline);
					duration = Math.Max(duration, timeline.frames[timeline.frames.Length - PathConstraintPositionTimeline.ENTRIES]);
				}
			}

			var eventValues = List(map, "events");
			if (eventValues.Count > 0) {
				var timeline = new EventTimeline(eventValues.Count);
				for (int i = 0; i < eventValues.Count; i++) {
					var eventMap = (Dictionary<string, object>)eventValues[i];
					EventData eventData = data.FindEvent((string)eventMap["name"]);
					if (eventData == null) throw new Exception("Event not found: " + eventMap["name"]);
					var e = new Event(Float(eventMap, "time", 0), eventData);
					e.Int = (int)Float(eventMap, "int", eventData.Int);
					e.Float = Float(eventMap, "float", eventData.Float);
					e.String = String(eventMap, "string", eventData.String);
					timeline.SetFrame(i, e);
				}
				timelines.Add(timeline);
				duration = Math.Max(duration, timeline.frames[eventValues.Count - 1]);
			}

			return new Animation(name, timelines, duration);
		}

		/// <summary>"stepped", or the four bezier control values, for the curve to the next key.</summary>
		private static void ReadCurve (Dictionary<string, object> valueMap, CurveTimeline timeline, int frameIndex, int frameCount) {
			object curve;
			if (frameIndex == frameCount - 1 || !valueMap.TryGetValue("curve", out curve)) return;
			if ("stepped".Equals(curve))
				timeline.SetStepped(frameIndex);
			else {
				var points = curve as List<object>;
				if (points != null && points.Count == 4)
					timeline.SetCurve(frameIndex, (float)points[0], (float)points[1], (float)points[2], (float)points[3]);
			}
		}

		private static SlotData FindSlot (SkeletonData data, string slotName) {
			SlotData slot = data.FindSlot(slotName);
			if (slot == null) throw new Exception("Slot not found: " + slotName);
			return slot;
		}

		private static List<object> List (Dictionary<string, object> map, string name) {
			object value;
			return map.TryGetValue(name, out value) && value is List<object> ? (List<object>)value : new List<object>();
		}

		private static Dictionary<string, object> Map (Dictionary<string, object> map, string name) {
			object value;
			return map.TryGetValue(name, out value) && value is Dictionary<string, object> ? (Dictionary<string, object>)value : new Dictionary<string, object>();
		}

		private static float Float (Dictionary<string, object> map, string name, float defaultValue) {
			object value;
			// A value that is not a float falls back to the default here; the Spine runtime casts
			// it and throws.
			return map.TryGetValue(name, out value) && value is float ? (float)value : defaultValue;
		}

		private static string String (Dictionary<string, object> map, string name, string defaultValue) {
			object value;
			return map.TryGetValue(name, out value) && value is string ? (string)value : defaultValue;
		}
	}
}
