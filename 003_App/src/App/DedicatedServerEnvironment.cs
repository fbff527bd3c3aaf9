/*
 * Keeps a headless campaign running on the console by swapping in console and do-nothing
 * replacements for engine parts that normally draw or show things. CampaignSetup.Update is meant
 * to be called with a tick number. On each call it first gives a campaign that has no map scene
 * yet the console map scene creator, then logs the game manager and game type state only when it
 * changes. After that it retries a one-time setup until the campaign reaches
 * PostInitializeFourthState. That setup initializes the banner manager, installs do-nothing map
 * event visuals and detaches the weather behavior from campaign events. ConsoleDebugManager sends
 * engine debug output to standard output and error. The static fields _initialized and _lastState
 * carry state between ticks.
 */
using System;
using App.Localization;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.CampaignBehaviors;

namespace App
{
    internal static class StartupGate
    {
        /// <summary>
        /// Runs initialize only when alreadyInitialized is false. It then calls isReady afresh, so
        /// the readiness check sees the effect of initialize, and runs load only when that returns
        /// false.
        /// </summary>
        internal static void Guard(bool alreadyInitialized, System.Action initialize, System.Func<bool> isReady, System.Action load) {
            if (!alreadyInitialized) { initialize(); }
            if (!isReady()) { load(); }
        }
    }
}

namespace App
{
    internal static class CampaignSetup
    {
        /// <summary>
        /// Value that BannerColorsLoaded compares each probed color against; a match on any one of
        /// them counts as not loaded.
        /// </summary>
        private const uint MissingColor = 0xDEADBEEF;

        /// <summary>
        /// Set once InitializeCampaign passes its state check and never cleared in this class, so
        /// the one-time setup runs at most once per process.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Starts null, and every built state string is non-null, so the first Update always logs.
        /// </summary>
        private static string _lastState;

        /// <summary>
        /// The scene creator check and state logging run on every tick, even after setup, while
        /// setup itself is retried each tick until it succeeds.
        /// </summary>
        public static void Update(int tick)
        {
            EnsureMapSceneCreator(tick);
            LogStateChange(tick);
            if (!_initialized) {
                InitializeCampaign();
            }
        }

        private static void EnsureMapSceneCreator(int tick)
        {
            var campaign = Campaign.Current;
            // Acts only while no map scene wrapper exists and the creator is not already a
            // ConsoleMapSceneCreator, so the swap and its log line happen once per campaign unless
            // something replaces the creator again.
            if (campaign != null && campaign.MapSceneWrapper == null && !(campaign.MapSceneCreator is ConsoleMapSceneCreator))
            {
                campaign.MapSceneCreator = new ConsoleMapSceneCreator();
                Console.WriteLine($"{StringTable.Text079()}{tick}");
            }
        }

        private static void LogStateChange(int tick)
        {
            // Each part falls back to the same placeholder text when its object is null, so the
            // combined string is never null.
            var managerState = GameManagerBase.Current != null ? k.A(GameManagerBase.Current) : (object)null;
            var gameTypeState = Game.Current?.GameType != null ? (object)k.A(Game.Current.GameType) : (object)null;
            var state = $"{StringTable.Text080()}{managerState ?? StringTable.Text081()}{StringTable.Text082()}{gameTypeState ?? StringTable.Text081()}";
            // Logs only on change: if ticks 1 to 40 give the same state, one line is printed, and
            // a new state at tick 41 prints a second line.
            if (state != _lastState)
            {
                Console.WriteLine($"{StringTable.Text083()}{tick}{StringTable.Text073()}{state}");
                _lastState = state;
            }
        }

        private static void InitializeCampaign()
        {
            // A non-Campaign game type, or a campaign not yet at PostInitializeFourthState,
            // returns without setting _initialized, so Update tries again next tick.
            var campaign = (object)Game.Current?.GameType as Campaign;
            if (campaign == null || k.A(campaign) != GameTypeLoadingStates.PostInitializeFourthState)
            {
                return;
            }

            // The flag is set before the steps below, so an exception from them, such as the
            // banner check, leaves it set and the setup is not run again.
            _initialized = true;
            Console.WriteLine(StringTable.Text084());
            // Creates the banner manager only if it has no instance, then loads icons only if the
            // probed colors are still missing.
            StartupGate.Guard(BannerManager.Instance != null, BannerManager.Initialize, BannerColorsLoaded, () => BannerManager.Instance.LoadBannerIcons());

            // Re-checks after loading; the exception propagates out of Update to its caller.
            if (!BannerColorsLoaded())
            {
                throw new InvalidOperationException(StringTable.Text085());
            }

            Console.WriteLine(StringTable.Text086());

            // An existing visual creator is kept, and only its map event visual creator is
            // replaced.
            if (campaign.VisualCreator == null)
            {
                campaign.VisualCreator = new VisualCreator();
            }

            if (!(campaign.VisualCreator.MapEventVisualCreator is MapEventVisualFactory))
            {
                campaign.VisualCreator.MapEventVisualCreator = new MapEventVisualFactory();
                Console.WriteLine(StringTable.Text087());
            }

            // The behavior stays attached to the campaign but no longer receives campaign events
            // through the dispatcher.
            var mapWeatherCampaignBehavior = campaign.GetCampaignBehavior<MapWeatherCampaignBehavior>();
            if (mapWeatherCampaignBehavior != null)
            {
                CampaignEventDispatcher.Instance.RemoveListeners(mapWeatherCampaignBehavior);
                Console.WriteLine(StringTable.Text088());
            }
        }

        /// <summary>
        /// Probes four fixed color indices and returns true only when none equals MissingColor,
        /// stopping at the first one that does.
        /// </summary>
        private static bool BannerColorsLoaded()
        {
            return BannerManager.GetColor(118) != MissingColor
                && BannerManager.GetColor(119) != MissingColor
                && BannerManager.GetColor(120) != MissingColor
                && BannerManager.GetColor(121) != MissingColor;
        }
    }

    /// <summary>
    /// Install sets it as the engine-wide Debug.DebugManager. Errors, failed asserts, abort and
    /// exit requests go to standard error, and prints and warnings go to standard output. Every
    /// rendering, watch and crash-report call is accepted and discarded.
    /// </summary>
    internal sealed class ConsoleDebugManager : IDebugManager
    {
        private const string Prefix = "[DedicatedServer Engine]";

        public static void Install()
        {
            Debug.DebugManager = new ConsoleDebugManager();
            Console.WriteLine(StringTable.Text089());
        }

        public void ShowError(string message)
        {
            Console.Error.WriteLine(StringTable.Text090() + message);
        }

        /// <summary>
        /// stackTrace and debugFilter are ignored; only the error text is written.
        /// </summary>
        public void PrintError(string error, string stackTrace, ulong debugFilter)
        {
            Console.Error.WriteLine(StringTable.Text090() + error);
        }

        public void PrintWarning(string warning, ulong debugFilter)
        {
            Console.WriteLine(StringTable.Text091() + warning);
        }

        public void Print(string message, int logLevel, Debug.DebugColor color, ulong debugFilter)
        {
            Console.WriteLine(StringTable.Text092() + message);
        }

        public void ShowWarning(string message)
        {
            Console.WriteLine(StringTable.Text091() + message);
        }

        public void ShowMessageBox(string lpText, string lpCaption, uint uType)
        {
            Console.WriteLine($"{StringTable.Text093()}{StringTable.Text094()}{lpCaption}{StringTable.Text095()}{lpText}");
        }

        /// <summary>
        /// A failed assertion is only logged, and execution continues in the caller.
        /// </summary>
        public void Assert(bool condition, string message, string callerFile, string callerMethod, int callerLine)
        {
            if (!condition)
            {
                Console.Error.WriteLine($"{StringTable.Text093()}{StringTable.Text096()}{message}{StringTable.Text097()}{callerFile}{StringTable.Text098()}{callerLine}{StringTable.Text076()}{callerMethod}{StringTable.Text068()}");
            }
        }

        public void SilentAssert(bool condition, string message, bool getDump, string callerFile, string callerMethod, int callerLine)
        {
            if (!condition)
            {
                Console.Error.WriteLine($"{StringTable.Text093()}{StringTable.Text099()}{message}{StringTable.Text097()}{callerFile}{StringTable.Text098()}{callerLine}{StringTable.Text076()}{callerMethod}{StringTable.Text068()}");
            }
        }

        public void DisplayDebugMessage(string message)
        {
        }

        public void WatchVariable(string name, object value)
        {
        }

        public void WriteDebugLineOnScreen(string message)
        {
        }

        public void RenderDebugLine(Vec3 position, Vec3 direction, uint color, bool depthCheck, float time)
        {
        }

        public void RenderDebugSphere(Vec3 position, float radius, uint color, bool depthCheck, float time)
        {
        }

        public void RenderDebugText3D(Vec3 position, string text, uint color, int screenPosOffsetX, int screenPosOffsetY, float time)
        {
        }

        public void RenderDebugFrame(MatrixFrame frame, float lineLength, float time)
        {
        }

        public void RenderDebugText(float screenX, float screenY, string text, uint color, float time)
        {
        }

        public void RenderDebugRectWithColor(float left, float bottom, float right, float top, uint color)
        {
        }

        /// <summary>
        /// Always returns Vec3.Zero, because SetDebugVector stores nothing.
        /// </summary>
        public Vec3 GetDebugVector()
        {
            return Vec3.Zero;
        }

        public void SetDebugVector(Vec3 vector)
        {
        }

        public void SetCrashReportCustomString(string customString)
        {
        }

        public void SetCrashReportCustomStack(string customStack)
        {
        }

        public void SetTestModeEnabled(bool testModeEnabled)
        {
        }

        /// <summary>
        /// Only logs the request; nothing here stops the game.
        /// </summary>
        public void AbortGame()
        {
            Console.Error.WriteLine(StringTable.Text100());
        }

        /// <summary>
        /// Logs the return code without exiting the process.
        /// </summary>
        public void DoDelayedexit(int returnCode)
        {
            Console.Error.WriteLine($"{StringTable.Text093()}{StringTable.Text101()}{returnCode}{StringTable.Text068()}");
        }

        public void ReportMemoryBookmark(string message)
        {
        }
    }

    /// <summary>
    /// Placed on the campaign by EnsureMapSceneCreator; each call logs a line and returns a new g.
    /// </summary>
    internal sealed class ConsoleMapSceneCreator : IMapSceneCreator
    {
        public IMapScene CreateMapScene()
        {
            Console.WriteLine(StringTable.Text102());
            return new g();
        }
    }

    /// <summary>
    /// Each map event gets its own visual object whose methods do nothing, so map events proceed
    /// with no visuals.
    /// </summary>
    internal sealed class MapEventVisualFactory : IMapEventVisualCreator
    {
        public IMapEventVisual CreateMapEventVisual(MapEvent mapEvent)
        {
            return new NoOpMapEventVisual();
        }

        private sealed class NoOpMapEventVisual : IMapEventVisual
        {
            public void Initialize(CampaignVec2 position, bool isVisible)
            {
            }

            public void OnMapEventEnd()
            {
            }

            public void SetVisibility(bool isVisible)
            {
            }
        }
    }
}
