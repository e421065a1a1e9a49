// Stand-in for the model service (Autodesk.Adn.*): sign-in that succeeds without calling the network,
// and a replacement for the REST client that reads the service's models and items from the JSON file
// named by the environment variable IW360_DATA (sample: stubs/iw360.json).
using Autodesk.Adn.InfraworksService.Models;
using Autodesk.Adn.InfraworksService.Models.Geometries;
using Autodesk.Adn.OAuthentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Adn.OAuthentication
{
    public class OAuthService
    {
        public OAuthService(string consumerKey, string consumerSecret, string baseUrl) { }
        public bool StartOAuth() => true;
    }
}

namespace Autodesk.Adn.InfraworksService.Service
{
    public class InfraworksRestService
    {
        readonly string _dataPath = Environment.GetEnvironmentVariable("IW360_DATA");

        public InfraworksRestService(OAuthService oauth) { }

        public List<ModelInfo> GetModels() => Data().ToObject<List<ModelInfo>>();

        public ItemCollection GetItemsByClass(int modelId, string className)
            => Items(modelId, className)?.ToObject<ItemCollection>();

        public T GetModelItem<T>(int modelId, string className, string collection, int itemId)
            => Items(modelId, className)["items"].Single(item => (int)item["id"] == itemId).ToObject<T>();

        // The data file: [{"id", "name", "classes": {"<class>": {"items": [{"id", ...}]}}}].
        JArray Data() => JArray.Parse(File.ReadAllText(_dataPath));

        JToken Items(int modelId, string className)
            => Data().Single(model => (int)model["id"] == modelId)["classes"]?[className];
    }
}

namespace Autodesk.Adn.InfraworksService.Models
{
    public class ModelInfo
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class ItemCollection
    {
        public List<ItemInfo> items { get; set; }
    }

    public class ItemInfo
    {
        public string id { get; set; }
    }

    public class Road
    {
        public int id { get; set; }
        public string name { get; set; }
        [JsonConverter(typeof(AiwGeometryConverter))]
        public AiwGeometry geometry { get; set; }
    }
}

namespace Autodesk.Adn.InfraworksService.Models.Geometries
{
    public enum AiwGeometryType { LineString, Polygon }

    public class AiwGeometry
    {
        public AiwGeometryType Type { get; set; }
    }

    public record AiwCoordinate(double X, double Y);

    public class AiwLineString : AiwGeometry
    {
        public List<AiwCoordinate> Coordinates { get; set; }
    }

    // Reads GeoJSON geometry: {"type": "LineString", "coordinates": [[lon, lat], ...]}.
    class AiwGeometryConverter : JsonConverter<AiwGeometry>
    {
        public override AiwGeometry ReadJson(JsonReader reader, Type objectType, AiwGeometry existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            JObject json = JObject.Load(reader);
            var type = Enum.Parse<AiwGeometryType>((string)json["type"]);
            if (type != AiwGeometryType.LineString)
                return new AiwGeometry { Type = type };
            return new AiwLineString
            {
                Type = type,
                Coordinates = json["coordinates"].Select(c => new AiwCoordinate((double)c[0], (double)c[1])).ToList()
            };
        }

        public override void WriteJson(JsonWriter writer, AiwGeometry value, JsonSerializer serializer)
            => throw new NotSupportedException();
    }
}
