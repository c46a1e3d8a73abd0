using UnityEngine;

namespace ChordGame.Enemies
{
    /// <summary>
    /// Health, feedback and scoring for an enemy; independent of the Enemy base class.
    /// </summary>
    public class EnemyHealth : MonoBehaviour
    {
        [Header("体力設定")]
        public float maxHealth = 100f;
        public float currentHealth;

        [Header("ダメージエフェクト")]
        [SerializeField] private GameObject damageEffectPrefab;
        [SerializeField] private AudioClip damageSound;
        [SerializeField] private AudioClip deathSound;

        [Header("スコア")]
        [SerializeField] private int scoreValue = 10;

        private AudioSource audioSource;

        public event System.Action OnEnemyDestroyed;

        private void Start()
        {
            // Health is set in Start, so damage taken before the first frame lowers the default of
            // 0.
            currentHealth = maxHealth;
            
            // オーディオソースの取得または追加
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        public void TakeDamage(float damageAmount)
        {
            // Negative amounts raise health without any cap at maxHealth.
            currentHealth -= damageAmount;

            // ダメージエフェクトの生成
            if (damageEffectPrefab != null)
            {
                Instantiate(damageEffectPrefab, transform.position, Quaternion.identity);
            }

            // ダメージ音の再生
            if (damageSound != null && audioSource != null)
            {
                audioSource.PlayOneShot(damageSound);
            }

            // デバッグログ
            Debug.Log($"敵がダメージを受けました。残り体力: {currentHealth}");

            // 体力が0以下になったら敵を撃破
            // Only the hit that takes health from above 0 to 0 or below calls Die, so hits landing
            // before the destroy takes effect don't die again.
            if (currentHealth <= 0 && currentHealth + damageAmount > 0)
            {
                Die();
            }
        }

        private void Die()
        {
            // 死亡時の効果音
            if (deathSound != null && audioSource != null)
            {
                // Played at this position rather than on this object's source, which is destroyed
                // at the end of this method and would cut it short.
                AudioSource.PlayClipAtPoint(deathSound, transform.position);
            }

            // スコア加算処理
            AddScore();

            // 敵撃破イベントの呼び出し
            OnEnemyDestroyed?.Invoke();

            // 敵オブジェクトの削除
            Destroy(gameObject);
        }

        /// <summary>
        /// Only logs the value; nothing accumulates a score here.
        /// </summary>
        private void AddScore()
        {
            Debug.Log($"スコア追加: {scoreValue}");
        }

        // 視覚的フィードバック用のギズモ
        private void OnDrawGizmosSelected()
        {
            // 体力バーの可視化
            float healthPercentage = currentHealth / maxHealth;
            // Width shrinks with health; it can be negative once health drops below 0.
            Vector3 barSize = new Vector3(1f * healthPercentage, 0.2f, 1f);
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(transform.position + Vector3.up * 1.5f, barSize);
        }
    }
}
