// Stand-ins for the host's plug-in interface and its text localization.
using System;

namespace GDPlugin
{
    /// <summary>What the host calls on each plug-in it loads.</summary>
    public interface IPlugin
    {
        DarkUI.Docking.DarkToolWindow pluginUI { get; set; }
        bool isWidget { get; }
        string Name { get; }
        string InsertAfter { get; }
        string MenuPath { get; }
        string gcsVersion { get; }
        bool isLicenseValidated { get; set; }
        void RunOnStart();
        void Run();
        void RunOnClose();
    }
}

namespace Localization
{
    /// <summary>Returns each text as given: the only language here is the code's own.</summary>
    public class LanguageProvider
    {
        public LanguageProvider(Type resourceOwner)
        {
        }

        public string GetResourceValue(string text)
        {
            return text;
        }
    }
}
