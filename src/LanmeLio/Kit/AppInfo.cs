namespace LanmeLio.Kit
{
    /// <summary>The running app's name, short id and version, set once at start.</summary>
    internal static class AppInfo
    {
        public static string ProductName { get; private set; }
        /// <summary>Short name used for the app's folders, such as the error log's.</summary>
        public static string Id { get; private set; }
        public static string Version { get; private set; }

        public static void Init(string productName, string id, string version)
        {
            ProductName = productName;
            Id = id;
            Version = version;
        }
    }
}
