// Stand-in for Unity's QualitySettings (UnityEngine): the six default quality levels, starting at the highest.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static readonly string[] Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        const int StartLevel = 5;

        static int _level = StartLevel;

        /// <summary>A fresh copy on each call, like Unity.</summary>
        public static string[] names => (string[])Names.Clone();

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            _level = index < 0 ? 0 : index >= Names.Length ? Names.Length - 1 : index;
        }

        internal static void Reset()
        {
            _level = StartLevel;
            vSyncCount = 1;
        }
    }
}
