// Stand-in for the game (RoR2): the local player — NetworkUser, its loadout, LocalUserManager and PlayerCharacterMasterController (copies the host's input into the body's input bank).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class NetworkLoadout : MonoBehaviour
    {
        readonly Loadout loadout = new Loadout();

        public void CopyLoadout(Loadout dest)
        {
            loadout.Copy(dest);
        }

    }

    public class NetworkUser : MonoBehaviour
    {
        public string userName = "Player";
        public bool isLocalPlayer = true;
        public CharacterMaster master;
        public LocalUser localUser;

        public NetworkLoadout networkLoadout => GetComponent<NetworkLoadout>();

        public CharacterBody GetCurrentBody()
        {
            return master ? master.GetBody() : null;
        }
    }

    public class LocalUser
    {
        public NetworkUser currentNetworkUser;
        public CameraRigController cameraRigController;
    }

    public static class LocalUserManager
    {
        static readonly List<LocalUser> localUsersList = new List<LocalUser> { new LocalUser() };

        /// <summary>
        /// This always returns the one LocalUser created here. In the game the list holds one
        /// LocalUser per signed-in local player, and this returns null when there is none.
        /// </summary>
        public static LocalUser GetFirstLocalUser() => localUsersList[0];
    }

    /// <summary>The player's control of a master: each fixed step the host's input goes into the body's input bank (unless the camera takes control away).</summary>
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;

        public CharacterMaster master => GetComponent<CharacterMaster>();
        public bool isConnected => networkUser;
        public CharacterBody body => master ? master.GetBody() : null;

        private void FixedUpdate()
        {
            CharacterBody current = body;
            InputBankTest bank = current ? current.GetComponent<InputBankTest>() : null;
            if (!bank || !networkUser || !networkUser.isLocalPlayer || Host.player != master) return;
            CameraRigController rig = networkUser.localUser != null ? networkUser.localUser.cameraRigController : null;
            bool control = !rig || rig.isControlAllowed;
            Host.PlayerInput input = Host.input;
            bank.moveVector = control ? input.move : Vector3.zero;
            if (input.aimDirection.sqrMagnitude > 0.0001f) bank.aimDirection = input.aimDirection.normalized;
            bank.skill1.PushState(control && input.skill1);
            bank.skill2.PushState(control && input.skill2);
            bank.skill3.PushState(control && input.skill3);
            bank.skill4.PushState(control && input.skill4);
            bank.jump.PushState(control && input.jump);
            bank.sprint.PushState(control && input.sprint);
        }
    }
}
