// Stand-in for Stimulsoft.Base.Json (the report library's copy of Json.NET): hands on to Newtonsoft.Json.
using System;

namespace Stimulsoft.Base.Json
{
    public static class JsonConvert
    {
        public static object DeserializeObject(string value, Type type)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject(value, type);
        }
    }
}
