using System.Collections.Generic;
using UnityEngine;

namespace KabutoMod.Modules
{
    // The mod's voice and sound effects, posted to the Wwise sound engine. Voice lines play from
    // a child object named "StormVoice" of the speaker, so they can be stopped or turned down
    // apart from the speaker's other sounds.
    public static class StormVoice
    {
        public const string voiceObjectName = "StormVoice";

        // Whether a bank of voice lines and a bank of sound effects were loaded.
        static bool voices, sfx;

        static readonly Dictionary<string, int> turns = new Dictionary<string, int>();

        // Loads the banks beside the plugin. A bank whose name holds "Voice" carries the voice
        // lines; any other, the sound effects.
        public static void Init(string[] banks)
        {
            AkSoundEngine.AddBasePath(Asset.folder);
            foreach (string bank in banks)
            {
                AKRESULT result = AkSoundEngine.LoadBank(bank, out uint _);
                if (result != AKRESULT.AK_Success)
                {
                    Log.Error($"sound bank {bank} did not load: {result}");
                    continue;
                }
                if (bank.Contains("Voice")) voices = true;
                else sfx = true;
            }
        }

        // One of the mod's own events while its bank is loaded, else the game's fallback.
        public static string Sfx(string[] events, string fallback)
        {
            if (!sfx || events == null || events.Length == 0) return fallback;
            return events[Random.Range(0, events.Length)];
        }

        // Says one of the lines, at this chance. An important line cuts off whatever the speaker
        // is saying; any other is dropped while a line is still being said.
        public static void Say(GameObject speaker, string[] lines, float chance, bool important = false)
        {
            if (!voices || !speaker || lines == null || lines.Length == 0) return;
            if (chance < 1f && Random.value >= chance) return;
            Speak(speaker, lines[Random.Range(0, lines.Length)], important);
        }

        // Says the lines in turn, one more each call, counted per key.
        public static void SayInTurn(GameObject speaker, string[] lines, string key, bool important = false)
        {
            if (!voices || !speaker || lines == null || lines.Length == 0) return;
            turns.TryGetValue(key, out int turn);
            turns[key] = turn + 1;
            Speak(speaker, lines[turn % lines.Length], important);
        }

        static void Speak(GameObject speaker, string line, bool important)
        {
            VoiceBox box = VoiceBox.Of(speaker, true);
            if (box.Busy)
            {
                if (!important) return;
                box.Stop();
            }
            box.Play(line);
        }
    }

    // The speaker's voice: the "StormVoice" child the lines are posted on, and how long the
    // current line keeps it busy.
    public class VoiceBox : MonoBehaviour
    {
        // How long a line counts as being said.
        const float lineTime = 2.5f;

        float busyUntil = float.MinValue;

        public bool Busy => Time.time < busyUntil;

        public static VoiceBox Of(GameObject speaker, bool create)
        {
            Transform voice = speaker.transform.Find(StormVoice.voiceObjectName);
            if (!voice)
            {
                if (!create) return null;
                voice = new GameObject(StormVoice.voiceObjectName).transform;
                voice.SetParent(speaker.transform, false);
            }
            VoiceBox box = voice.GetComponent<VoiceBox>();
            return box ? box : voice.gameObject.AddComponent<VoiceBox>();
        }

        // Stops the speaker's current line, if it has a voice.
        public static void Hush(GameObject speaker)
        {
            VoiceBox box = speaker ? Of(speaker, false) : null;
            if (box) box.Stop();
        }

        public void Play(string line)
        {
            AkSoundEngine.PostEvent(line, gameObject);
            busyUntil = Time.time + lineTime;
        }

        public void Stop()
        {
            AkSoundEngine.StopAll(gameObject);
            busyUntil = float.MinValue;
        }
    }

    public static class QuietSound
    {
        // Scales what this object plays, 1 being its own volume.
        public static void SetVolume(GameObject gameObject, float volume)
        {
            if (!gameObject) return;
            AkSoundEngine.SetGameObjectOutputBusVolume(AkSoundEngine.GetAkGameObjectID(gameObject),
                AkSoundEngine.AK_INVALID_GAME_OBJECT, volume);
        }
    }
}
