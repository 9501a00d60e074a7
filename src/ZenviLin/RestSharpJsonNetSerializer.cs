/*
 * A RestSharp serializer that turns request bodies into JSON through Json.NET.
 */
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace ZenviLin
{
    public class RestSharpJsonNetSerializer : ISerializer
    {
        public string ContentType { get; set; } = "application/json";

        public string Serialize(object obj) {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
