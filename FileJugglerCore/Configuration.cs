namespace FileJugglerCore
{
    /// <summary>Short access to the configuration folder.</summary>
    public static class Configuration
    {
        public static string ConfigurationPath => CoreConfig.Instance.ConfigurationPath;
    }
}
