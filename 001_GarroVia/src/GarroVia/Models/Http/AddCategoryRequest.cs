/*
 * Request bodies for adding categories: one carries a single name, the other a name plus an
 * optional count written under the key n.
 */
using Newtonsoft.Json;

namespace GarroVia.Models.Http
{
    public class AddCategoryRequest
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    public class AddCategoriesRequest
    {
        [JsonProperty(PropertyName = "n")]
        public int? Count{ get; set; }

        [JsonProperty (PropertyName = "name")]
        public string Name { get; set; }
    }

}
