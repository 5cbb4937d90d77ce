using System;
using Newtonsoft.Json;
using QuasaRia.Core.Repository;
using QuasaRia.Core.Repository.SystemSettings;
using QuasaRia.Core.Serialization;
using Xunit;

namespace QuasaRia.Tests.Core.Serialization
{
    public class SerializedObjectTests
    {
        public class TestSetting : SystemSetting
        {
            [JsonProperty]
            public string Value { get; set; }
        }

        // Wrapped as the repository providers store an object: object JSON inside SerializedObject JSON.
        private static string Store(TestSetting setting)
        {
            var wrapper = new SerializedObject { WrappedObject = new GenericJsonSerializer<TestSetting>().Serialize(setting) };
            return new GenericJsonSerializer<SerializedObject>().Serialize(wrapper);
        }

        [Fact]
        public void StoredObjectReadsBackWithTheGivenIdAndName()
        {
            var id = Guid.NewGuid();
            string stored = Store(new TestSetting { Value = "x" });

            var setting = SerializedObject.Deserialize(id.ToString(), "Setting", stored, new GenericJsonSerializer<TestSetting>(), out var messages);

            Assert.Equal("x", setting.Value);
            Assert.Equal(id, setting.Id);
            Assert.Equal("Setting", setting.Name);
            Assert.Empty(messages);
        }

        [Fact]
        public void WrapperWithoutObjectIsRefused()
        {
            string stored = new GenericJsonSerializer<SerializedObject>().Serialize(new SerializedObject());

            Assert.ThrowsAny<Exception>(() => SerializedObject.Deserialize("1", "n", stored, new GenericJsonSerializer<TestSetting>(), out _));
        }
    }
}
