// Stand-in for the coop framework's policy on patched game methods: the original runs while the
// framework itself applies a change on this thread.
namespace GameInterface.Policies
{
    public static class CallOriginalPolicy
    {
        [ThreadStatic]
        private static bool _allowed;

        public static bool IsOriginalAllowed() => _allowed;

        public static void RunOriginal(Action action)
        {
            _allowed = true;
            try { action(); }
            finally { _allowed = false; }
        }
    }
}
