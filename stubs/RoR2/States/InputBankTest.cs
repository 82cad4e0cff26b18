// Stand-in for the game (RoR2): the body's input bank (buttons, move and aim) that players and AIs fill (plain C#).
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Holds buttons, move and unit aim; a zero aim is ignored, and aim rays start at the body's
    /// aim origin or transform.
    /// </summary>
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool hasPressBeenClaimed;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                hasPressBeenClaimed &= newState;
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;
        public ButtonState activateEquipment;

        public Vector3 moveVector;
        Vector3 aim = Vector3.forward;

        public Vector3 aimDirection
        {
            get { return aim; }
            set { aim = value.sqrMagnitude > 0f ? value.normalized : aim; }
        }

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
        }

        public Ray GetAimRay()
        {
            return new Ray(aimOrigin, aimDirection);
        }
    }
}
