using Newtonsoft.Json;
using QuasaRia.Core.Serialization;
using Xunit;

namespace QuasaRia.Tests.Core.Serialization
{
    public class ArrayReferencePreservingConverterTests
    {
        public class Holder
        {
            public int[] First { get; set; }
            public int[] Second { get; set; }
        }

        [Fact]
        public void SharedArrayStaysSharedAfterARoundTrip()
        {
            var shared = new[] { 1, 2, 3 };
            var settings = Serializer<Holder>.CreateDefaultSettings();

            string json = JsonConvert.SerializeObject(new Holder { First = shared, Second = shared }, settings);
            var copy = JsonConvert.DeserializeObject<Holder>(json, settings);

            Assert.Equal(shared, copy.First);
            Assert.Same(copy.First, copy.Second);
        }
    }
}
