using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using StormVoice = KabutoMod.Modules.StormVoice;

namespace KabutoMod.Survivors.Kabuto.Components
{
    /// <summary>
    /// Speaks Kabuto's death line, and a hurt line when he loses a real
    /// chunk of health.
    /// </summary>
    public class KabutoVoice : MonoBehaviour
    {
        /// <summary>
        /// A fraction of full combined health. With 500 full, losing 75 between two frames speaks.
        /// </summary>
        private const float heavyHit = 0.15f;
        private const float hurtCooldown = 4f;

        private HealthComponent health;
        private float lastHealth;
        private bool wasAlive = true;
        /// <summary>
        /// Far in the past, so the first heavy hit speaks straight away.
        /// </summary>
        private float lastHurt = -99f;

        private void Start()
        {
            health = GetComponent<HealthComponent>();
            if (health)
            {
                lastHealth = health.combinedHealth;
            }
        }

        private void Update()
        {
            if (!health || !wasAlive)
            {
                return;
            }

            if (!health.alive)
            {
                // Set before speaking, so the death line is said once. This component says nothing
                // after that.
                wasAlive = false;
                StormVoice.Say(gameObject, KabutoVoiceLines.Death, 1f, true);
                return;
            }

            // Losing a real chunk of health rather than every tick of damage,
            // with a cooldown so it cannot stack into a stream.
            float now = Time.time;
            float currentHealth = health.combinedHealth;
            // Measured frame to frame, so damage spread over several frames does not add up.
            // Healing raises the baseline.
            if (lastHealth - currentHealth >= heavyHit * health.fullCombinedHealth && now - lastHurt > hurtCooldown)
            {
                lastHurt = now;
                StormVoice.Say(gameObject, KabutoVoiceLines.Hurt, 1f, false);
            }
            lastHealth = currentHealth;
        }
    }

    /// <summary>
    /// Says Kabuto's lobby line shortly after his entry is shown.
    /// </summary>
    /// <remarks>
    /// Waiting a quarter of a second past the show lets the lobby's own
    /// select cues land first.
    /// </remarks>
    public class KabutoLobbyVoice : MonoBehaviour
    {
        private const float delay = 0.25f;
        private float shownAt;
        private bool said;

        private void OnEnable()
        {
            // Unscaled time keeps the delay running while the time scale is zero. Resetting on
            // enable makes each showing speak again.
            shownAt = Time.unscaledTime;
            said = false;
        }

        private void OnDisable()
        {
            KabutoMod.Modules.VoiceBox.Hush(gameObject);
        }

        private void Update()
        {
            if (said || Time.unscaledTime - shownAt < delay)
            {
                return;
            }
            // Marked before the local check, so a remote player's entry never retries.
            said = true;

            // Only the person who picked Kabuto should be spoken to.
            RoR2.SurvivorMannequins.SurvivorMannequinSlotController slot =
                GetComponentInParent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            // Without a slot or network user, the line is still spoken.
            if (slot && slot.networkUser && !slot.networkUser.isLocalPlayer)
            {
                return;
            }

            StormVoice.Say(gameObject, KabutoVoiceLines.Lobby, 1f, true);
        }
    }
}
