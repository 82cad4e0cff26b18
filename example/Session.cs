// One game session played by commands: the boot, the character select, the run, and each command
// of the host's part (spawning, aiming, moving, buttons, keys, time, the console, partners' signals,
// hits, places and states, the next stage, the language, and printing what is on screen and heard).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using EntityStates;
using KabutoMod;
using KabutoMod.Forms;
using KizunaMod;
using RoR2;
using TMPro;
using UnityEngine;

namespace KabutoExample
{
    /// <summary>
    /// Drives one game through Host: Start boots and begins a run, then Run takes one command line
    /// at a time, writing results to output while System.Console text collects in log for Print and
    /// TakeLog.
    /// </summary>
    public class Session
    {
        public const string survivor = "QuaneniaKabutoBody";
        /// <summary>
        /// Static, so the boot happens once per process; a later session's Start skips it and only
        /// shows the select screen and starts a new run.
        /// </summary>
        static bool booted;

        readonly TextWriter output;
        readonly StringWriter log = new StringWriter();
        /// <summary>
        /// How many entries of AkSoundEngine.posted were already reported; set when the session is
        /// made, so earlier sounds never print.
        /// </summary>
        int heard = AkSoundEngine.posted.Count;

        public Session(TextWriter output)
        {
            this.output = output;
        }

        public CharacterBody player => Host.player ? Host.player.GetBody() : null;

        /// <summary>The log since the last print, or since the last call.</summary>
        public string TakeLog()
        {
            string text = log.ToString();
            // Clearing the builder empties the writer, so the next call returns only text written
            // after this one.
            log.GetStringBuilder().Clear();
            return text;
        }

        /// <summary>Boots the game with the mod (once a process), shows the character select, then starts a run as the mod's survivor.</summary>
        public void Start()
        {
            // From here on everything written to System.Console in the process lands in this
            // session's log, not the real console.
            System.Console.SetOut(log);
            if (!booted)
            {
                booted = true;
                Host.Boot(() =>
                {
                    // Done inside the boot callback before the chainloader starts the plugin, and
                    // only on the first Start.
                    Partners.Register();
                    Chainloader.Start(typeof(KabutoPlugin).Assembly);
                });
            }
            GameObject shown = Host.ShowCharacterSelect(survivor);
            // Half a second of game time passes before the select screen is reported and the run
            // begins.
            Host.Advance(0.5f);
            output.WriteLine("character select: " + (shown ? shown.name : "nothing"));
            Host.StartRun(survivor);
            output.WriteLine("run started as " + survivor);
        }

        public void Run(string line)
        {
            // A null separator array splits on any whitespace and empty entries are dropped, so
            // wait followed by several spaces and 2 still gives two words.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # do nothing.
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            // Only format, index and argument errors, such as a bad number, a missing argument or
            // an unknown button, are caught and echoed with a leading ?; other exceptions leave
            // Run.
            try
            {
                // The command word is matched lower-cased, so SPAWN works as spawn; the arguments
                // keep their case.
                Command(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                output.WriteLine("? " + line + " (" + e.Message + ")");
            }
        }

        void Command(string name, string[] args)
        {
            switch (name)
            {
                case "spawn":
                    Vector3 at = Point(args, 1);
                    // Roster names spawn the partner's cloned body on the player team; any other
                    // first word is passed to Host.SpawnMonster, e.g. spawn Haku 0 0 5 makes a
                    // QuaneniaHakuBody at (0, 0, 5).
                    CharacterMaster master = Partners.roster.Contains(args[0])
                        ? Host.SpawnBody("Quanenia" + args[0] + "Body", at, TeamIndex.Player)
                        : Host.SpawnMonster(args[0], at);
                    output.WriteLine("spawned " + master.GetBody().name);
                    break;
                case "aim":
                    if (!player) throw new ArgumentException("the player has no body");
                    // Aim is the unit vector from the body's aim origin to the point, e.g. origin
                    // (0, 1, 0) and point (0, 1, 5) give (0, 0, 1).
                    Host.input.aimDirection = (Point(args, 0) - player.aimOrigin).normalized;
                    break;
                case "move":
                    // x and z go to the horizontal axes with y zero, e.g. move 1 0 gives (1, 0,
                    // 0).
                    Host.input.move = new Vector3(Number(args[0]), 0f, Number(args[1]));
                    break;
                case "hold":
                case "release":
                    Button(args[0], name == "hold");
                    break;
                case "tap":
                    // tap keeps the button down for 0.1 s of game time, then lets go.
                    Button(args[0], true);
                    Host.Advance(0.1f);
                    Button(args[0], false);
                    break;
                case "key":
                    // Parsed case-insensitively, so f2 gives KeyCode.F2; an unknown name throws
                    // ArgumentException, which Run reports.
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), args[0], true);
                    Input.SetKey(key, true);
                    Host.Advance(Engine.frameTime);
                    Input.SetKey(key, false);
                    break;
                case "wait":
                    Host.Advance(Number(args[0]));
                    break;
                case "console":
                    // The remaining words, rejoined with single spaces, are submitted to the game
                    // console as the local user.
                    RoR2.Console.instance.SubmitCmd(Host.localUser, string.Join(" ", args));
                    break;
                case "signal":
                    Signal(args);
                    break;
                case "hit":
                    Hit(args);
                    break;
                case "place":
                    // Passes the name, the partner's body and the point read from the third
                    // argument to Kizuna.MarkPlace.
                    Kizuna.MarkPlace(args[0], Partner(args[1]), Point(args, 2));
                    break;
                case "state":
                    // Targets the nearest living body outside the player team; only the word on
                    // passes true, any other word passes false.
                    Kizuna.SetState(args[0], Nearest(TeamIndex.Player, Point(args, 2)), args[1] == "on");
                    break;
                case "stage":
                    Host.NextStage();
                    break;
                case "language":
                    RoR2.Language.SetCurrentLanguage(args[0]);
                    break;
                case "print":
                    Print();
                    break;
                default:
                    output.WriteLine("commands: spawn normal|elite|boss|<partner> x y z, aim x y z, move x z, "
                        + "hold|release|tap primary|secondary|utility|special|jump|sprint, key <key>, wait <seconds>, "
                        + "console <command>, signal <name> <partner> [x y z], hit <partner> primary|special|wind x y z, "
                        + "place <name> <partner> x y z, state <name> on|off x y z, stage, language <name>, print, quit; partners: "
                        + string.Join(" ", Partners.roster));
                    break;
            }
        }

        /// <summary>
        /// Invariant culture makes 1.5 parse the same on every locale; bad text throws
        /// FormatException, which Run reports.
        /// </summary>
        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads three numbers starting at index from; too few arguments throw
        /// IndexOutOfRangeException, e.g. aim 1 2.
        /// </summary>
        static Vector3 Point(string[] args, int from) => new Vector3(Number(args[from]), Number(args[from + 1]), Number(args[from + 2]));

        static void Button(string button, bool down)
        {
            Host.PlayerInput input = Host.input;
            switch (button)
            {
                case "primary": input.skill1 = down; break;
                case "secondary": input.skill2 = down; break;
                case "utility": input.skill3 = down; break;
                case "special": input.skill4 = down; break;
                case "jump": input.jump = down; break;
                case "sprint": input.sprint = down; break;
                default: throw new ArgumentException("no button " + button);
            }
        }

        static CharacterBody Partner(string partner)
        {
            // The first listed body whose Kizuna character is the partner name plus Body, e.g.
            // Minato matches MinatoBody.
            CharacterBody body = CharacterBody.readOnlyInstancesList.FirstOrDefault(b => Kizuna.CharacterOf(b) == partner + "Body");
            if (!body) throw new ArgumentException("no living " + partner);
            return body;
        }

        // The living body of another team than the given one nearest the point.
        static CharacterBody Nearest(TeamIndex team, Vector3 point) => CharacterBody.readOnlyInstancesList
            .Where(b => b.teamComponent.teamIndex != team && b.healthComponent.alive)
            .OrderBy(b => (b.corePosition - point).sqrMagnitude).FirstOrDefault();

        // The partner's living body sends the signal; its other is the enemy nearest the point.
        void Signal(string[] args)
        {
            CharacterBody source = Partner(args[1]);
            // Five or more arguments mean a point was given; otherwise the search starts at the
            // source's own position.
            Vector3 point = args.Length >= 5 ? Point(args, 2) : source.corePosition;
            CharacterBody other = Nearest(source.teamComponent.teamIndex, point);
            // The position sent is the enemy's own when no point was given and an enemy exists,
            // else the point, which without x y z is the source's position; the line ends with the
            // handler count Send returns.
            output.WriteLine("signal " + args[0] + ": " + Kizuna.Send(args[0], source, other, other && args.Length < 5 ? other.corePosition : point) + " handler(s)");
        }

        // A partner's move landing on the enemy nearest the point: a blast from that kind of move, or a wind art.
        void Hit(string[] args)
        {
            CharacterBody source = Partner(args[0]);
            // Only primary, special and wind are moves; wind is blasted with the primary damage
            // source.
            if (args[1] != "primary" && args[1] != "special" && args[1] != "wind") throw new ArgumentException("no move " + args[1]);
            CharacterBody other = Nearest(source.teamComponent.teamIndex, Point(args, 2));
            if (!other) throw new ArgumentException("no enemy");
            // A one-unit blast on the target's core with the partner's damage and no distance
            // falloff.
            var blast = new BlastAttack
            {
                attacker = source.gameObject,
                inflictor = source.gameObject,
                teamIndex = source.teamComponent.teamIndex,
                position = other.corePosition,
                radius = 1f,
                baseDamage = source.damage,
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic,
                    args[1] == "special" ? DamageSource.Special : DamageSource.Primary),
            };
            // Only wind blasts carry the KizunaMarks.wind mark; it is added before Fire so the
            // blast goes out with it.
            if (args[1] == "wind") KizunaMarks.Add(blast, KizunaMarks.wind);
            output.WriteLine("hit " + other.name + ": " + blast.Fire().hitCount + " hit(s)");
        }

        void Print()
        {
            output.WriteLine($"--- {Time.time:0.00}s, language {RoR2.Language.currentLanguageName}");
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                // Each buff index with a nonzero count, e.g. three stacks show as the buff def's
                // name followed by x3.
                string buffs = string.Join(", ", Enumerable.Range(0, BuffCatalog.buffCount)
                    .Where(i => body.GetBuffCount((BuffIndex)i) > 0)
                    .Select(i => BuffCatalog.GetBuffDef((BuffIndex)i).name + " x" + body.GetBuffCount((BuffIndex)i)));
                string states = string.Join(", ", body.GetComponents<EntityStateMachine>()
                    .Select(m => m.customName + " " + (m.state != null ? m.state.GetType().Name : "-")));
                HealthComponent health = body.healthComponent;
                output.WriteLine($"{body.GetDisplayName()} ({body.teamComponent.teamIndex}) at {body.transform.position}: "
                    + $"health {health.health:0}/{health.fullHealth:0}; states {states}; buffs {buffs}");
                FormGauge gauge = FormGauge.Of(body);
                if (gauge) output.WriteLine($"  form gauge {gauge.value:0.0}");
            }
            // Searches the HUD, inactive children included, for a transform named FormSlot; no HUD
            // means it is reported hidden.
            Transform slot = Host.hud ? Host.hud.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "FormSlot") : null;
            if (slot && slot.gameObject.activeInHierarchy)
                output.WriteLine("HUD form slot: " + string.Join(" | ", slot.GetComponentsInChildren<TextMeshProUGUI>(true)
                    .Where(t => t.gameObject.activeInHierarchy).Select(t => t.name + " \"" + t.text + "\"")));
            else
                output.WriteLine("HUD form slot: hidden");
            if (AkSoundEngine.posted.Count > heard)
                output.WriteLine("sounds: " + string.Join(", ", AkSoundEngine.posted.Skip(heard)
                    .Select(e => e.name + " on " + (e.gameObject ? e.gameObject.name : "nothing"))));
            // Moves the mark to the end so the next print lists only newer sounds.
            heard = AkSoundEngine.posted.Count;
            // Drains the console log so each print shows only lines written since the previous
            // one.
            string text = TakeLog();
            if (text.Length > 0) output.Write("log:\n" + text);
        }
    }
}
