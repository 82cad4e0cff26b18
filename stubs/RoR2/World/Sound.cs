// Stand-in for the Wwise sound engine (AkSoundEngine) and the game's soundbank loader: every event posted and bank loaded is recorded so it can be read back.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2,
    AK_FileNotFound = 66
}

public static class AkSoundEngine
{
    /// <summary>One posted event (stand-in only).</summary>
    public struct PostedEvent
    {
        public string name;
        public GameObject gameObject;
    }

    public const ulong AK_INVALID_GAME_OBJECT = ulong.MaxValue;

    static readonly List<string> basePaths = new List<string>();

    /// <summary>Every event posted, in order (stand-in only).</summary>
    public static readonly List<PostedEvent> posted = new List<PostedEvent>();
    /// <summary>Every bank loaded, in order (stand-in only).</summary>
    public static readonly List<string> loadedBanks = new List<string>();
    /// <summary>Objects whose sounds were all stopped, in order (stand-in only).</summary>
    public static readonly List<GameObject> stoppedObjects = new List<GameObject>();
    /// <summary>Output volume set per game object id (stand-in only).</summary>
    public static readonly Dictionary<ulong, float> outputVolumes = new Dictionary<ulong, float>();

    /// <summary>Wwise's id of a name: 32-bit FNV-1 of the lower-case name.</summary>
    public static uint GetIDFromString(string in_pszString)
    {
        uint hash = 2166136261;
        foreach (char c in in_pszString.ToLowerInvariant())
        {
            hash *= 16777619;
            hash ^= (byte)c;
        }
        return hash;
    }

    public static void PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        posted.Add(new PostedEvent { name = in_pszEventName, gameObject = in_gameObjectID });
    }

    public static AKRESULT AddBasePath(string in_pszBasePath)
    {
        if (!basePaths.Contains(in_pszBasePath)) basePaths.Add(in_pszBasePath);
        return AKRESULT.AK_Success;
    }

    /// <summary>A bank file (".bnk") loads when found as given or in a base path; a bare name is one of the game's own banks.</summary>
    public static AKRESULT LoadBank(string in_pszString, out uint out_bankID)
    {
        out_bankID = 0;
        if (in_pszString.EndsWith(".bnk") && !File.Exists(in_pszString) && !basePaths.Exists(p => File.Exists(Path.Combine(p, in_pszString))))
            return AKRESULT.AK_FileNotFound;
        out_bankID = GetIDFromString(in_pszString);
        loadedBanks.Add(in_pszString);
        return AKRESULT.AK_Success;
    }

    public static ulong GetAkGameObjectID(GameObject gameObject)
    {
        return gameObject ? (ulong)(uint)gameObject.GetInstanceID() : AK_INVALID_GAME_OBJECT;
    }

    public static AKRESULT SetGameObjectOutputBusVolume(ulong in_emitterID, ulong in_listenerID, float in_fControlValue)
    {
        outputVolumes[in_emitterID] = in_fControlValue;
        return AKRESULT.AK_Success;
    }

    public static void StopAll(GameObject in_gameObjectID)
    {
        stoppedObjects.Add(in_gameObjectID);
    }
}

namespace RoR2.WwiseUtils
{
    /// <summary>Loads its banks when it starts.</summary>
    public class SoundbankLoader : MonoBehaviour
    {
        public string[] soundbankStrings = new string[0];

        private void Start()
        {
            foreach (string bank in soundbankStrings) AkSoundEngine.LoadBank(bank, out _);
        }
    }
}
