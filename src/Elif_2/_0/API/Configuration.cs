namespace Elif_2._0.API
{
    public class Configuration
    {
        /// <summary>
        /// All report endpoints are built by appending to this base, so it must end with a slash.
        /// The environment variable BASE_API, when set, takes the place of the default address.
        /// </summary>
        public static string BASE_API => System.Environment.GetEnvironmentVariable("BASE_API") ?? "https://www.updates-server.example/api/financabeta/";
        public static string BASE_API_REPORT => Configuration.BASE_API + "reports/";
    }
}
