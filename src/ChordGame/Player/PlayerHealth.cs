/*
 * Tracks the player's health and shows it on an optional slider and text, colouring the slider
 * fill from a gradient and blinking it toward lowHealthColor while health is at or under a
 * threshold. TakeDamage clamps health at 0, plays a random damage clip, raises OnHealthChanged,
 * refreshes the UI, applies knockback and, at 0, raises OnDeath and deactivates the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ChordGame.Player
{
    public class PlayerHealth : MonoBehaviour
    {
        [Header("ヘルス設定")]
        [SerializeField] private float maxHealth = 100f;
        [SerializeField] private float currentHealth;
        
        [Header("ヘルス表示設定")]
        [SerializeField] private Slider healthSlider;
        [SerializeField] private Text healthText;
        [SerializeField] private Gradient healthColorGradient;
        
        [Header("点滅エフェクト")]
        [SerializeField] private float lowHealthThreshold = 30f;
        [SerializeField] private float blinkSpeed = 2f;
        [SerializeField] private Color lowHealthColor = Color.red;
        
        [Header("ダメージ音設定")]
        [SerializeField] private AudioClip[] damageSounds;
        [SerializeField] private AudioSource damageAudioSource;
        
        [Header("イベント")]
        public UnityEvent<float> OnHealthChanged; // ヘルスが変化した時のイベント
        public UnityEvent OnDeath;                // プレイヤーが死亡した時のイベント

        private bool isLowHealth = false;
        private float lastBlinkTime = 0f;

        private void Awake()
        {
            // Health is filled before the UI is set up so the slider and text start at full.
            currentHealth = maxHealth;
            InitializeHealthUI();
            
            // AudioSourceの初期化
            if (damageAudioSource == null)
            {
                damageAudioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        private void InitializeHealthUI()
        {
            if (healthSlider != null)
            {
                healthSlider.minValue = 0f;
                healthSlider.maxValue = maxHealth;
                healthSlider.value = currentHealth;
            }

            if (healthText != null)
            {
                UpdateHealthText();
            }

            // デフォルトの色グラデーション設定
            if (healthColorGradient == null)
            {
                healthColorGradient = new Gradient();
                GradientColorKey[] colorKey = new GradientColorKey[3];
                colorKey[0] = new GradientColorKey(Color.red, 0.0f);
                colorKey[1] = new GradientColorKey(Color.yellow, 0.5f);
                colorKey[2] = new GradientColorKey(Color.green, 1.0f);

                GradientAlphaKey[] alphaKey = new GradientAlphaKey[3];
                alphaKey[0] = new GradientAlphaKey(1.0f, 0.0f);
                alphaKey[1] = new GradientAlphaKey(1.0f, 0.5f);
                alphaKey[2] = new GradientAlphaKey(1.0f, 1.0f);

                healthColorGradient.SetKeys(colorKey, alphaKey);
            }
        }

        public void TakeDamage(float damage, Vector2 knockbackDirection = default)
        {
            // Zero or negative damage returns early with no sound, event or UI change, and this
            // method never raises health.
            if (damage <= 0) return;

            currentHealth -= damage;
            // Clamped so the UI never shows negative health: 20 health taking 35 damage ends at 0.
            currentHealth = Mathf.Max(currentHealth, 0);

            // ダメージ音を再生
            PlayDamageSound();

            // イベント通知
            OnHealthChanged?.Invoke(currentHealth);

            UpdateHealthUI();
            // Knockback is applied before the death check, so a lethal hit still pushes the body
            // before it is deactivated.
            HandleKnockback(knockbackDirection);

            if (currentHealth <= 0)
            {
                Die();
            }
        }

        private void UpdateHealthUI()
        {
            // スライダーの更新
            UpdateHealthSlider();

            // テキストの更新
            UpdateHealthText();

            // 低ヘルス状態のチェック
            CheckLowHealthState();
        }

        private void UpdateHealthSlider()
        {
            if (healthSlider != null)
            {
                healthSlider.value = currentHealth;

                // 色のグラデーション適用
                float healthPercentage = currentHealth / maxHealth;
                var image = healthSlider.fillRect.GetComponent<Image>();
                if (image != null)
                {
                    image.color = healthColorGradient.Evaluate(healthPercentage);
                }
            }
        }

        private void UpdateHealthText()
        {
            if (healthText != null)
            {
                // Rounds both values for display, so 72.6 of 100 shows as 73/100.
                healthText.text = $"{Mathf.RoundToInt(currentHealth)}/{Mathf.RoundToInt(maxHealth)}";
            }
        }

        private void CheckLowHealthState()
        {
            // The threshold is an absolute amount, not a share of maxHealth, and the flag is only
            // recomputed after damage, so blinking in Update starts with the hit that takes health
            // to 30 or below by default.
            isLowHealth = currentHealth <= lowHealthThreshold;
        }

        private void Update()
        {
            // 低ヘルス時の点滅エフェクト
            if (isLowHealth && healthSlider != null)
            {
                var image = healthSlider.fillRect.GetComponent<Image>();
                if (image != null)
                {
                    // PingPong rises from 0 to 1 and back; at blinkSpeed 2 a full cycle takes one
                    // second.
                    float blink = Mathf.PingPong(Time.time * blinkSpeed, 1f);
                    // Lerping from the gradient colour for the current health toward lowHealthColor
                    // makes the bar blink between the two while health stays low.
                    image.color = Color.Lerp(healthColorGradient.Evaluate(currentHealth / maxHealth), lowHealthColor, blink);
                }
            }
        }

        private void HandleKnockback(Vector2 knockbackDirection)
        {
            if (knockbackDirection != Vector2.zero)
            {
                Rigidbody2D rb = GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    // The direction's length is the impulse size; the default zero vector skips
                    // knockback, and with no Rigidbody2D nothing happens.
                    rb.AddForce(knockbackDirection, ForceMode2D.Impulse);
                }
            }
        }

        private void Die()
        {
            Debug.Log("[PlayerHealth] Player died!");
            // Listeners run before the object is deactivated, which also stops Update and the
            // blink.
            OnDeath?.Invoke();
            gameObject.SetActive(false);
        }

        private void PlayDamageSound()
        {
            if (damageSounds != null && damageSounds.Length > 0 && damageAudioSource != null)
            {
                // Random.Range with ints excludes the upper bound, so every index from 0 to
                // Length-1 can be picked.
                var randomClip = damageSounds[Random.Range(0, damageSounds.Length)];
                damageAudioSource.PlayOneShot(randomClip);
            }
        }

        public float GetCurrentHealth() => currentHealth;
        public float GetMaxHealth() => maxHealth;
    }
}
