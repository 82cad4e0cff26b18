// Stand-in for the bonds library KizunaMod: gifts one character gives another (a revival, a blessing...).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaGifts
    {
        // The signal every gift sends: source the giver, other the receiver, at the receiver.
        public const string signal = "Kizuna.Gift";

        private static readonly HashSet<string> optedOut = new HashSet<string>();
        // Receiver -> the time its gift runs out.
        private static readonly ConditionalWeakTable<CharacterBody, Holder> given = new ConditionalWeakTable<CharacterBody, Holder>();

        private class Holder
        {
            public float until;
        }

        public static bool IsPerson(CharacterBody body)
        {
            return Kizuna.IsPerson(body);
        }

        // A partner mod whose character takes no gifts from others.
        public static void OptOut(string character)
        {
            if (character != null) optedOut.Add(character);
        }

        // Whether the master's character takes no gifts.
        public static bool OptedOut(CharacterMaster master)
        {
            string character = master ? Kizuna.CharacterOf(master.bodyPrefab) : null;
            return character != null && optedOut.Contains(character);
        }

        // The giver's gift to the receiver, held for that many seconds: threaded, and signalled so
        // the receiver's mod can answer it.
        public static void Give(CharacterBody giver, CharacterBody receiver, float seconds)
        {
            if (!giver || !receiver) return;
            given.GetOrCreateValue(receiver).until = Time.time + seconds;
            Kizuna.Thread(giver, receiver);
            Kizuna.Send(signal, giver, receiver, receiver.corePosition);
        }

        // Seconds left of the gift the body holds (0 when none).
        public static float Left(CharacterBody body)
        {
            return body && given.TryGetValue(body, out Holder holder) ? Mathf.Max(0f, holder.until - Time.time) : 0f;
        }
    }
}
