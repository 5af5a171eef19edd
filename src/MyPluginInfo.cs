/*
 * Holds the constant identifier, descriptive name and version string that the plugin registers
 * with BepInEx.
 */
namespace HighlightBoxPlaces
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "HighlightBoxPlaces";
        public const string PLUGIN_NAME = "Highlightes all places where the product currently will be stored";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
