// Stand-in for spine-unity's MeshGenerator, named by src/Spine/Unity/MeshGeneratorBuffers.cs. Meshes are
// not built here (there is no renderer), so it has no members.
namespace Spine.Unity {
	public class MeshGenerator {
	}
}
