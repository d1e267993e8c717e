// Stand-in for the MediaPortal host (see README.md): what the host asks of a plug-in's start class
// to list it and open its window.
namespace MediaPortal.GUI.Library
{
    public interface ISetupForm
    {
        string PluginName();

        int GetWindowId();
    }
}
