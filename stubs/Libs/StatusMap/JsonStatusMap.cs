// Stand-in for the maker's status map client: the Assets of the JSON file named by the
// setting StatusMap:File.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Braroro.Elvovia.TC.Libs.DataModels;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    /// <summary>
    /// A number in a parameter's Value is read as an int, any other value as its text.
    /// </summary>
    public class JsonStatusMap : IStatusMap
    {
        public JsonStatusMap(IConfiguration configuration)
        {
            var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
            var assets = JsonNode.Parse(File.ReadAllText(configuration["StatusMap:File"]))["Assets"].Deserialize<List<Asset>>(options);

            foreach (var parameter in assets.Where(a => a.Parameters != null).SelectMany(a => a.Parameters))
            {
                if (parameter.Value is JsonElement element)
                {
                    parameter.Value = element.ValueKind == JsonValueKind.Number ? element.GetInt32() : element.ToString();
                }
            }

            Asset = new AssetStatusMap(assets);
        }

        public AssetStatusMap Asset { get; }
    }
}
