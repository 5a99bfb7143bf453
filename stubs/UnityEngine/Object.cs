// Stand-in for the Unity engine: placeholder, grows in its own issue.
namespace UnityEngine
{
}
