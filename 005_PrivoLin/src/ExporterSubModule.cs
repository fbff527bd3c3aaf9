/*
 * Exports a PNG picture of each item, lord and troop in a loaded campaign, driven entirely by the
 * per-frame application tick. Game-load hooks arm a countdown that calls Begin, which lists the
 * objects into a queue of jobs and skips any whose file already exists. The tick then hands at
 * most six jobs at a time to the thumbnail cache and writes off any that take too long. It waits
 * for each saved file to stop growing before PngFix swaps its colour channels. When the queue, the
 * in-flight list and the pending fixes have all been empty for over a second, Finish writes a done
 * marker and quits the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Tableaus;
using TaleWorlds.MountAndBlade.View.Tableaus.Thumbnails;
using TaleWorlds.ObjectSystem;

namespace PrivoLin
{
    /// <summary>
    /// Draws a picture of every item, lord and troop in the game and saves each
    /// one as a PNG. Nothing renders unless something asks for it, so the run
    /// begins only after a campaign has loaded.
    ///
    /// Where the pictures go:
    ///   Root()/{item,lord,troop}/&lt;object id&gt;.png
    /// </summary>
    public sealed class ExporterSubModule : MBSubModuleBase
    {
        /// <summary>
        /// Upper bound on thumbnail requests handed to ThumbnailCacheManager at once; the tick
        /// refills up to this count each frame as jobs finish.
        /// </summary>
        private const int MaxInFlight = 6;

        /// <summary>
        /// Jobs listed by Begin but not yet dispatched, drained in first-in first-out order by the
        /// tick.
        /// </summary>
        private readonly Queue<Job> _queue = new Queue<Job>();
        /// <summary>
        /// Jobs dispatched to the thumbnail cache and still waiting for OnTexture, OnCancel or the
        /// 20-second timeout.
        /// </summary>
        private readonly List<Job> _inFlight = new List<Job>();
        /// <summary>
        /// Files already saved by OnTexture whose red and blue channels still need swapping once
        /// the file stops growing.
        /// </summary>
        private readonly List<PendingFix> _pendingFix = new List<PendingFix>();
        /// <summary>
        /// Opened only by Begin when no done marker exists; Log writes through ?. so lines logged
        /// before that or after Finish are dropped.
        /// </summary>
        private StreamWriter _log;
        private string _root = "";
        private bool _running;
        private bool _begun;
        private int _total;
        private int _done;
        private int _failed;
        /// <summary>
        /// Seconds spent with the queue, the in-flight list and the pending fixes all empty; Finish
        /// runs once this passes one second.
        /// </summary>
        private float _idle;
        /// <summary>
        /// Both countdowns work the same way: a value above zero is counted down by the tick and
        /// fires once when it reaches zero or below, and -1 means disarmed.
        /// </summary>
        private float _menuTimer = -1;
        private float _beginTimer = -1;
        /// <summary>
        /// Set when listing the objects throws; Finish then leaves out the done marker.
        /// </summary>
        private bool _cutShort;
        /// <summary>
        /// Keeps the auto-start countdown from being armed more than once.
        /// </summary>
        private bool _autoStart;

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();
            // When asked to, a new campaign is started without waiting for a player.
            if (Environment.GetEnvironmentVariable("EVRILIN_EXPORT_AUTOSTART") == "1" && !_autoStart)
            {
                _autoStart = true;
                // When this runs out, OnApplicationTick starts a sandbox campaign.
                _menuTimer = 4.0f;
            }
        }

        public override void OnGameLoaded(Game game, object initializerObject)
        {
            base.OnGameLoaded(game, initializerObject);
            // Only campaigns are exported; other game types leave the countdown disarmed.
            if (game.GameType is Campaign)
            {
                // Begin waits three seconds of ticks. If OnGameInitializationFinished also sets
                // the timer before it expires, its five seconds replace this, and Begin's _begun
                // guard keeps a second expiry from doing the work twice.
                _beginTimer = 3.0f;
            }
        }

        public override void OnGameInitializationFinished(Game game)
        {
            base.OnGameInitializationFinished(game);
            if (game.GameType is Campaign)
            {
                _beginTimer = 5.0f;
            }
        }

        /// <summary>
        /// Uses EVRILIN_EXPORT_ROOT when it holds anything but whitespace, otherwise an
        /// Evrilin/images folder under the roaming application-data folder.
        /// </summary>
        public static string Root()
        {
            string env = Environment.GetEnvironmentVariable("EVRILIN_EXPORT_ROOT");
            if (string.IsNullOrWhiteSpace(env))
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evrilin", "images");
            }
            return env;
        }

        private void Begin()
        {
            // _begun is set before any other work, so a second timer expiry returns here.
            if (_begun)
            {
                return;
            }
            _begun = true;
            _root = Root();
            Directory.CreateDirectory(_root);
            // A done marker from an earlier finished run makes this return with _running still
            // false, so the tick dispatches nothing and the game stays open.
            if (File.Exists(Path.Combine(_root, "export-done.txt")))
            {
                return;
            }
            // Overwrites the log on each run (append is false) and writes UTF-8 without a
            // byte-order mark; AutoFlush keeps lines on disk if the game stops mid-run.
            _log = new StreamWriter(Path.Combine(_root, "export.log"), false, new UTF8Encoding(false)) { AutoFlush = true };
            Log("PrivoLin started " + DateTime.Now.ToString("O"));

            try
            {
                foreach (ItemObject item in MBObjectManager.Instance.GetObjectTypeList<ItemObject>())
                {
                    // Banner items and entries with no usable id are never drawn.
                    if (item == null || string.IsNullOrWhiteSpace(item.StringId) || item.IsBannerItem)
                    {
                        continue;
                    }
                    string path = Target("item", item.StringId);
                    // Pictures already on disk are skipped, so a run that stopped part way resumes
                    // with only the missing ones.
                    if (File.Exists(path))
                    {
                        continue;
                    }
                    ItemObject captured = item;
                    // The creation data is built only when the tick dispatches the job, because it
                    // needs the texture and cancel callbacks made there.
                    _queue.Enqueue(new Job
                    {
                        Path = path,
                        Create = (set, cancel) => new ItemThumbnailCreationData(captured, "", set, cancel),
                    });
                }

                foreach (CharacterObject character in MBObjectManager.Instance.GetObjectTypeList<CharacterObject>())
                {
                    // Template characters are skipped.
                    if (character == null || character.IsTemplate)
                    {
                        continue;
                    }
                    // A lord, a minor faction hero or a wanderer counts as a lord.
                    string kind;
                    if (character.IsHero && character.HeroObject != null
                        && (character.HeroObject.IsLord || character.HeroObject.IsMinorFactionHero || character.HeroObject.IsWanderer))
                    {
                        kind = "lord";
                    }
                    else if (!character.IsHero &&
                        (character.Occupation == Occupation.Soldier || character.Occupation == Occupation.Mercenary
                         || character.Occupation == Occupation.Villager || character.Occupation == Occupation.Bandit
                         || character.Occupation == Occupation.Outlaw))
                    {
                        // A non-hero villager, for example, lands here and is saved as troop/<its
                        // own id>.png.
                        kind = "troop";
                    }
                    else
                    {
                        // Everything else gets no picture, including heroes that are none of lord,
                        // minor faction hero or wanderer, and non-heroes with other occupations.
                        continue;
                    }
                    // A lord is keyed by the id of its hero.
                    string id = kind == "lord" && character.HeroObject != null
                        ? character.HeroObject.StringId : character.StringId;
                    // An empty hero or character id would give a nameless file, so it is skipped.
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        continue;
                    }
                    string path = Target(kind, id);
                    if (File.Exists(path))
                    {
                        continue;
                    }
                    // The appearance is captured now, at listing time, and this same code is used
                    // when the job is dispatched later.
                    CharacterCode code = CharacterCode.CreateFrom(character);
                    _queue.Enqueue(new Job
                    {
                        Path = path,
                        Create = (set, cancel) => new CharacterThumbnailCreationData(code, set, cancel, true, 512, 240),
                    });
                }
            }
            catch (Exception e)
            {
                // Objects queued before the exception are still drawn; only the done marker is
                // held back.
                Log("! could not list the pictures: " + e);
                _cutShort = true;
            }

            _total = _queue.Count;
            // With nothing to draw, Finish runs straight away; it writes the marker and quits
            // unless EVRILIN_EXPORT_STAY is set.
            _running = _total > 0;
            Log(_total + " pictures to draw");
            Message("Evrilin: drawing " + _total + " pictures...");
            if (!_running)
            {
                Finish();
            }
        }

        protected override void OnApplicationTick(float dt)
        {
            base.OnApplicationTick(dt);

            // A failure of the auto-start is written to a file in the temp folder, because the
            // export log is not open yet at this point.
            if (_menuTimer > 0)
            {
                _menuTimer -= dt;
                if (_menuTimer <= 0)
                {
                    try
                    {
                        TaleWorlds.MountAndBlade.MBGameManager.StartNewGame(
                            new SandBox.SandBoxGameManager(() => new Campaign(
                                CampaignGameMode.Campaign,
                                new TaleWorlds.CampaignSystem.AdvancedStartOptions.AdvancedStartOptionsData())));
                    }
                    catch (Exception e)
                    {
                        File.AppendAllText(Path.Combine(Path.GetTempPath(), "evrilin-export-error.txt"), e + Environment.NewLine);
                    }
                }
            }

            // Begin fires on the tick where the countdown crosses zero; later ticks skip this
            // because the timer then stays at or below zero.
            if (_beginTimer > 0)
            {
                _beginTimer -= dt;
                if (_beginTimer <= 0)
                {
                    Begin();
                }
            }

            // Nothing is dispatched until Begin has queued work and the thumbnail cache exists.
            if (!_running || ThumbnailCacheManager.Current == null)
            {
                return;
            }

            // A thumbnail that never comes back would leave the whole run waiting
            // for ever, so each one is only allowed so long.
            foreach (Job job in _inFlight.ToList())
            {
                // The loop walks a copy made by ToList, since jobs are removed from _inFlight
                // inside it; Age counts seconds since dispatch.
                job.Age += dt;
                // Finished is set by OnTexture or OnCancel, which have already counted the job as
                // done or failed.
                if (job.Finished)
                {
                    _inFlight.Remove(job);
                    continue;
                }
                if (job.Age > 20.0f)
                {
                    Log("! timed out: " + job.Path);
                    _failed += 1;
                    // Marking it finished makes a late OnTexture or OnCancel for this job return
                    // at once, so it is neither counted twice nor saved after being written off.
                    job.Finished = true;
                    try
                    {
                        // Errors while releasing are ignored, so one bad texture cannot stop the
                        // tick.
                        ThumbnailCacheManager.Current.DestroyTexture(job.Data);
                    }
                    catch (Exception)
                    {
                    }
                    _inFlight.Remove(job);
                }
            }

            // Refills up to MaxInFlight; with six in flight and two removed above this tick, two
            // more are dispatched.
            while (_inFlight.Count < MaxInFlight && _queue.Count > 0)
            {
                Job job = _queue.Dequeue();
                try
                {
                    // The callbacks close over this job, so OnTexture and OnCancel know which
                    // request they answer.
                    job.Data = job.Create(delegate(Texture texture) { OnTexture(job, texture); },
                                          delegate() { OnCancel(job); });
                    ThumbnailCacheManager.Current.CreateTexture(job.Data);
                    // The job is added only after CreateTexture returns; a throw from Create or
                    // CreateTexture counts it as failed, and it is not retried in this run.
                    _inFlight.Add(job);
                }
                catch (Exception e)
                {
                    Log("! " + job.Path + ": " + e.Message);
                    _failed += 1;
                }
            }

            // The colours can only be put right after the picture is on disk, and
            // writing it takes a few frames of its own. One that does not come is
            // dropped from done.
            foreach (PendingFix fix in _pendingFix.ToList())
            {
                fix.Age += dt;
                // -1 stands for a missing file and can never match a positive length.
                long length = File.Exists(fix.Path) ? new FileInfo(fix.Path).Length : -1;
                // A file counts as written once it is non-empty, has the same length as on the
                // previous tick and is over half a second old. For example, 4000 bytes at 0.3 s
                // and then 4000 at 0.6 s passes, while the first sighting always fails because
                // LastLength starts at -1.
                if (length > 0 && length == fix.LastLength && fix.Age > 0.5f)
                {
                    if (!PngFix.SwapRedBlue(fix.Path))
                    {
                        // The entry is dropped whether or not the swap worked; a failed swap only
                        // logs and still counts as done.
                        Log("~ could not fix the colours: " + fix.Path);
                    }
                    _pendingFix.Remove(fix);
                    continue;
                }
                if (fix.Age > 30.0f)
                {
                    Log("! never written to disk: " + fix.Path);
                    // OnTexture already counted this picture as done, so it is moved over to
                    // failed here.
                    _done -= 1;
                    _failed += 1;
                    _pendingFix.Remove(fix);
                    continue;
                }
                // Remembers this tick's length for the stability check on the next tick.
                fix.LastLength = length;
            }

            // Done only once every queued picture has been drawn AND saved, and
            // a second's worth of idle ticks has gone by.
            if (_queue.Count == 0 && _inFlight.Count == 0 && _pendingFix.Count == 0)
            {
                // Finish clears _running, so the early return above keeps this from firing again.
                _idle += dt;
                if (_idle > 1.0f)
                {
                    Finish();
                }
            }
        }

        private void OnTexture(Job job, Texture texture)
        {
            // A job already written off by the timeout or a cancel ignores a late texture.
            if (job.Finished)
            {
                return;
            }
            try
            {
                // The item, lord or troop folder may not exist yet, so it is created before
                // saving.
                Directory.CreateDirectory(Path.GetDirectoryName(job.Path));
                texture.SaveToFile(job.Path, false);
                // The saved picture has its red and blue channels the wrong way
                // round; PngFix puts them back once the file is on disk.
                _pendingFix.Add(new PendingFix { Path = job.Path });
                // Counted as done as soon as the save returns; the pending fix moves it to failed
                // if the file never settles within 30 seconds.
                _done += 1;
            }
            catch (Exception e)
            {
                Log("! could not save " + job.Path + ": " + e.Message);
                _failed += 1;
            }
            finally
            {
                // Whatever happened, the job is marked finished so the tick removes it from
                // _inFlight on the next frame.
                job.Finished = true;
                try
                {
                    // Each one is released once done, so they are not left piled up.
                    if (job.Data != null)
                    {
                        ThumbnailCacheManager.Current.DestroyTexture(job.Data);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Progress shows when the combined count is a multiple of 100, such as 100, 200 or
            // 300. Timeouts, cancels and dispatch failures also raise the count but show no
            // message of their own, so a hundred can be passed without one.
            if ((_done + _failed) % 100 == 0)
            {
                Message("Evrilin: " + (_done + _failed) + "/" + _total);
            }
        }

        private void OnCancel(Job job)
        {
            // Ignored if the texture already arrived or the timeout fired, so each job is counted
            // once.
            if (job.Finished)
            {
                return;
            }
            // Its data is released here too, once the job is marked finished.
            job.Finished = true;
            try
            {
                ThumbnailCacheManager.Current.DestroyTexture(job.Data);
            }
            catch (Exception)
            {
            }
            _failed += 1;
            Log("! cancelled: " + job.Path);
        }

        private void Finish()
        {
            // Clearing _running stops all dispatch and file polling in the tick.
            _running = false;
            Log("done: " + _done + " saved, " + _failed + " failed");
            // A run whose list could not be read whole is not marked done, so the
            // next start tries again.
            if (_cutShort)
            {
                Log("! the picture list could not be read whole, so this run is not marked done");
            }
            else
            {
                // The marker records the time and the counts; its presence makes the next Begin
                // return without drawing anything.
                File.WriteAllText(Path.Combine(_root, "export-done.txt"),
                    DateTime.Now.ToString("O") + "\n" + _done + " ok\n" + _failed + " failed\n");
            }
            Message("Evrilin: saved " + _done + " pictures. The game closes now.");
            // Once the log is disposed and set to null, later Log calls are skipped.
            _log?.Dispose();
            _log = null;
            // Setting EVRILIN_EXPORT_STAY to any value, even an empty one, keeps the game running.
            if (Environment.GetEnvironmentVariable("EVRILIN_EXPORT_STAY") == null)
            {
                Utilities.QuitGame();
            }
        }

        /// <summary>
        /// Characters the platform forbids in file names become underscores; on Windows an id such
        /// as a:b becomes a_b.png under _root/kind. It reads _root, so it gives a correct path only
        /// after Begin has set it.
        /// </summary>
        private string Target(string kind, string id)
        {
            string safe = new string(id.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(_root, kind, safe + ".png");
        }

        private void Log(string line)
        {
            _log?.WriteLine(line);
        }

        private static void Message(string text)
        {
            // Any exception from the message display is swallowed, so a progress note cannot
            // interrupt the export.
            try { InformationManager.DisplayMessage(new InformationMessage(text)); } catch (Exception) { }
        }

        /// <summary>
        /// One picture request: where to save it, how to build its creation data, and the state the
        /// tick tracks while the request is in flight.
        /// </summary>
        private sealed class Job
        {
            public string Path = "";
            /// <summary>
            /// Called once at dispatch with the texture callback and the cancel callback; the
            /// result is kept in Data for CreateTexture and DestroyTexture.
            /// </summary>
            public Func<Action<Texture>, Action, ThumbnailCreationData> Create;
            public ThumbnailCreationData Data;
            public float Age;
            /// <summary>
            /// Set by whichever of OnTexture, OnCancel or the timeout comes first; the others then
            /// do nothing.
            /// </summary>
            public bool Finished;
        }

        /// <summary>
        /// A saved file waiting for its colour swap; Age is seconds since it was queued.
        /// </summary>
        private sealed class PendingFix
        {
            public string Path = "";
            public float Age;
            /// <summary>
            /// Stays -1 until the first tick measures the file, so a file is never accepted on the
            /// tick it is first measured.
            /// </summary>
            public long LastLength = -1;
        }
    }
}
