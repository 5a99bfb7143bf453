using System.Collections.Generic;
using Assets.modules.utils.Serializer;
using Xunit;

namespace Game.Tests
{
    // Legacy user profiles are stored as base64 BinaryFormatter blobs: the build must keep that path alive.
    public class StreamSerializerTests
    {
        [Fact]
        public void Base64RoundTripKeepsTheObject()
        {
            var profile = new Dictionary<string, int> { { "level", 7 }, { "gold", 120 } };

            string stored = StreamSerializer.Serialize(profile);
            var restored = (Dictionary<string, int>)StreamSerializer.DeserializeFromBase64(stored);

            Assert.Equal(profile, restored);
        }
    }
}
