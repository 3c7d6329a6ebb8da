// Stand-in for the runtime library of an outside multi-language tool, which no registry serves.
// It holds only the event that the control subscribes to; nothing here raises it.
namespace MlRuntime
{
    public static class MlRuntime
    {
        public static event System.Action LanguageChanged;
    }
}
