// Stands in for SimpleJson2.JsonObject: a JSON object as a string-keyed dictionary (ConfigCacheData reads the
// pack categories into it with Newtonsoft).
using System.Collections.Generic;

namespace SimpleJson2
{
    public class JsonObject : Dictionary<string, object> { }
}
