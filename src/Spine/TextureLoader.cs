/*
 * Loader contract: Load takes an AtlasPage and a path, and Unload takes the texture as an object.
 */
using System;

namespace Spine {
	public interface TextureLoader {
		void Load (AtlasPage page, String path);
		void Unload (Object texture);
	}
}
