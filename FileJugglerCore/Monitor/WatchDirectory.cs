namespace FileJugglerCore.Monitor
{
    /// <summary>A folder a rule watches. Interval is in seconds; 0 monitors the folder for changes instead of polling.</summary>
    public class WatchDirectory
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool WatchSubDirs { get; set; }
        public int Interval { get; set; }

        public WatchDirectory Clone()
        {
            return (WatchDirectory)MemberwiseClone();
        }
    }
}
