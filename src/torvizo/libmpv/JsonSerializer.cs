namespace libmpv.Json
{
    public static class JsonSerializer
    {
        public static T DeserializeObject<T>(string value) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
    }
}
