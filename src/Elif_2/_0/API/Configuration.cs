namespace Elif_2._0.API
{
    public class Configuration
    {
        /// <summary>
        /// All report endpoints are built by appending to this base, so it must end with a slash.
        /// </summary>
        public static string BASE_API => "https://www.updates-server.example/api/financabeta/";
        public static string BASE_API_REPORT => Configuration.BASE_API + "reports/";
    }
}
