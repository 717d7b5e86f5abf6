public static class HttpHeaders
{
    public const string allaccept = "*/*";
}
