// Stands in for the Android preferences plug-in's namespace nn.game.stud.preferences: MainController imports it, nothing from it is used.
namespace nn.game.stud.preferences
{
    // A namespace without a type does not reach the compiled assembly, so it holds this empty marker.
    internal static class PreferencesNamespace
    {
    }
}
