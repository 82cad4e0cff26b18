// Stand-in for the bonds library KizunaMod: gifts one character gives another (a revival, a blessing...).
using System.Collections.Generic;
using RoR2;

namespace KizunaMod
{
    public static class KizunaGifts
    {
        // The signal every gift sends: source the giver, other the receiver, at the receiver.
        private const string signal = "Kizuna.Gift";

        private static readonly HashSet<string> optedOut = new HashSet<string>();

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

        // The giver's gift to the receiver: threaded, and signalled so the receiver's mod can answer
        // it (the stand-in keeps nothing of how long it lasts).
        public static void Give(CharacterBody giver, CharacterBody receiver, float seconds)
        {
            if (!giver || !receiver) return;
            Kizuna.Thread(giver, receiver);
            Kizuna.Send(signal, giver, receiver, receiver.corePosition);
        }
    }
}
