// Stand-in for SteamVR's bundled Json.NET (Valve.Newtonsoft.Json): forwards to the Newtonsoft.Json package.
namespace Valve.Newtonsoft.Json
{
    public static class JsonConvert
    {
        public static string SerializeObject(object value)
        {
            return global::Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}
