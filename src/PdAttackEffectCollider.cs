/*
 * Gives a lock-on attack effect a trigger collider and turns each trigger entry into damage, hit
 * effects and knockback, all scaled by one rhythm timing. Awake adds the collider and looks for a
 * looping music AudioSource, and Update keeps isTrackPlaying in step with that source every frame.
 * When something enters the trigger, it is filtered by tag and the damage flags. The timing is
 * then taken from SetRhythmTiming's value while the track plays, or Perfect otherwise, and it
 * drives the damage multiplier, the knockback multiplier and the extra Perfect effect. Targets
 * with PlayerHealth are handled in OnTriggerEnter2D, while enemies go through ProcessEnemyDamage,
 * which also pushes their Rigidbody2D.
 */
using UnityEngine;
using System.Linq;

// ChordGame名前空間のインポート
using ChordGame.Enemies;
using ChordGame.Player;

/// <summary>
/// ロックオン技のエフェクトが持つコライダーを制御するスクリプト
/// </summary>
public class PdAttackEffectCollider : MonoBehaviour
{
    /// <summary>
    /// Base damage before the right-click divisor and the timing multiplier; GetDamage and
    /// SetDamage read and replace it.
    /// </summary>
    [SerializeField] 
    private float damage = 10f; // エネミーに与えるダメージ

    /// <summary>
    /// Base push before the timing multiplier; the product is clamped between minKnockbackForce and
    /// maxKnockbackForce only when applied to a Rigidbody2D.
    /// </summary>
    [SerializeField]
    private float knockbackForce = 10f; // ノックバック力
    [SerializeField]
    private float maxKnockbackForce = 20f; // 最大ノックバック力
    [SerializeField]
    private float minKnockbackForce = 2f; // 最小ノックバック力

    /// <summary>
    /// A target must carry one of these tags after the Enemy/Player flags have had their veto; an
    /// empty array lets nothing be damaged.
    /// </summary>
    [SerializeField] 
    private string[] damageableTags = new string[] { "Enemy", "Player" }; // ダメージを与える可能性のあるタグ

    [SerializeField] 
    private bool enableEnemyDamage = true; // エネミーへのダメージを有効にするフラグ

    [SerializeField] 
    private LayerMask enemyLayer; // エネミーレイヤー
    [SerializeField] 
    private LayerMask playerLayer; // プレイヤーレイヤー
    [SerializeField] 
    private bool enablePlayerDamage = false; // プレイヤーへのダメージを有効にするフラグ
    
    [SerializeField] 
    private GameObject perfectHitEffectPrefab; // トイメラの嗤い専用ヒットエフェクト
    [SerializeField] 
    private GameObject hitEffectPrefab; // 通常のヒットエフェクト

    /// <summary>
    /// These three values are written onto the target's Rigidbody2D on every knockback and stay
    /// there afterwards.
    /// </summary>
    [SerializeField] 
    private float enemyMass = 1f; // エネミーの質量
    [SerializeField] 
    private float enemyLinearDrag = 0.5f; // エネミーの線形抵抗
    [SerializeField] 
    private float enemyAngularDrag = 0.1f; // エネミーの角度抵抗
    
    /// <summary>
    /// Box wins when both flags are true; with neither set, SetupCollider adds no collider.
    /// </summary>
    [Header("コライダー設定")]
    [SerializeField] 
    private bool useBoxCollider = true; // ボックスコライダー使用フラグ
    [SerializeField] 
    private Vector2 boxColliderSize = new Vector2(1f, 1f); // ボックスコライダーのサイズ
    [SerializeField] 
    private float circleColliderRadius = 0.5f; // 円形コライダーの半径
    [SerializeField] 
    private bool useCircleCollider = false; // 円形コライダー代替フラグ

    /// <summary>
    /// Created on this GameObject by SetupCollider.
    /// </summary>
    private Collider2D attackCollider; // アタック用コライダー
    /// <summary>
    /// Set only through SetRhythmTiming and read only while the track is playing.
    /// </summary>
    private RhythmManager.RhythmTiming currentTiming; // 現在のタイミング
    /// <summary>
    /// Method parameters and locals named knockbackDirection shadow this field; OnDrawGizmos reads
    /// the field itself.
    /// </summary>
    private Vector2 knockbackDirection; // ノックバック方向
    private RhythmManager rhythmManager; // リズムマネージャー
    private AudioSource musicAudioSource; // 音楽再生用AudioSource
    private RhythmManager.RhythmTiming lastFrameTiming = RhythmManager.RhythmTiming.Perfect; // 最後のフレームでのタイミング
    /// <summary>
    /// Mirrors musicAudioSource.isPlaying each frame and is forced false when no source was found.
    /// </summary>
    private bool isTrackPlaying = false; // 楽曲再生中かどうか

    private void Awake()
    {
        // A missing RhythmManager is only logged; Awake goes on to find the music source and add
        // the collider.
        rhythmManager = FindFirstObjectByType<RhythmManager>();
        if (rhythmManager == null)
        {
            Debug.LogError("[PdAtEffectCollider] RhythmManager not found in the scene!");
        }

        // 音楽再生用AudioSourceを取得
        musicAudioSource = FindMusicAudioSource();

        // コライダー設定
        SetupCollider();

        Debug.Log($"[PdAtEffectCollider] Collider setup complete. Box: {useBoxCollider}, Circle: {useCircleCollider}");
    }

    /// <summary>
    /// 音楽再生用AudioSourceを見つける
    /// </summary>
    private AudioSource FindMusicAudioSource()
    {
        // シーン内の全AudioSourceを探索
        AudioSource[] audioSources = FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
        
        // 楽曲名が含まれている、正しい音量のAudioSourceを探す
        foreach (var source in audioSources)
        {
            // All four conditions must hold: a clip, a clip name containing "Music"
            // (case-sensitive), looping, and volume above zero. Results are unsorted, so with
            // several matches, which one is taken is not fixed; the search runs once, in Awake.
            if (source.clip != null && 
                source.clip.name.Contains("Music") && 
                source.loop && 
                source.volume > 0)
            {
                Debug.Log($"[PdAtEffectCollider] Found music AudioSource: {source.name}");
                return source;
            }
        }
        
        Debug.LogWarning("[PdAtEffectCollider] No suitable AudioSource found for music playback");
        // With null, Update keeps isTrackPlaying false, so every hit is treated as Perfect.
        return null;
    }

    private void OnDestroy()
    {
    }
    
    /// <summary>
    /// コライダー設定
    /// </summary>
    private void SetupCollider()
    {
        // On the call from Awake the field is still null, so this only replaces a collider on a
        // later call.
        if (attackCollider != null)
        {
            Destroy(attackCollider);
        }

        // Box takes precedence; the cast is valid because the component was just added with that
        // type.
        if (useBoxCollider)
        {
            attackCollider = gameObject.AddComponent<BoxCollider2D>();
            ((BoxCollider2D)attackCollider).size = boxColliderSize;
        }
        else if (useCircleCollider)
        {
            attackCollider = gameObject.AddComponent<CircleCollider2D>();
            ((CircleCollider2D)attackCollider).radius = circleColliderRadius;
        }

        if (attackCollider != null)
        {
            // As a trigger the effect passes through targets and reports them through
            // OnTriggerEnter2D rather than pushing them physically.
            attackCollider.isTrigger = true;
        }
    }

    /// <summary>
    /// 外部からタイミング情報を設定するメソッド
    /// </summary>
    public void SetRhythmTiming(RhythmManager.RhythmTiming timing)
    {
        // This value is returned by GetCurrentRhythmTiming only while music is playing.
        currentTiming = timing;
        Debug.Log($"[PdAtEffectCollider] Rhythm Timing set to: {currentTiming}");
    }

    /// <summary>
    /// 毎フレーム処理
    /// </summary>
    private void Update()
    {
        // 音楽再生状態の確認（AudioSource使用）
        if (musicAudioSource != null)
        {
            // Pausing or stopping the source both read as not playing; only changes of state are
            // logged.
            bool currentPlayingState = musicAudioSource.isPlaying;
            
            // 再生状態の変化を検出
            if (currentPlayingState != isTrackPlaying)
            {
                isTrackPlaying = currentPlayingState;
                
                if (isTrackPlaying)
                {
                    Debug.Log("[PdAtEffectCollider] Track started, enabling timing tracking");
                }
                else
                {
                    Debug.Log("[PdAtEffectCollider] Track stopped, disabling timing tracking");
                }
            }
        }
        else
        {
            // AudioSourceが見つからない場合は追跡を無効化
            isTrackPlaying = false;
        }
    }

    /// <summary>
    /// 楽曲再生中のみリズムタイミングを取得
    /// </summary>
    private RhythmManager.RhythmTiming GetCurrentRhythmTiming()
    {
        // 楽曲が再生されていない場合は常にPerfect
        if (!isTrackPlaying)
        {
            // Without a playing track the stored timing is ignored, so damage gets 1.5x and
            // knockback 1.5x as for Perfect.
            Debug.Log("[PdAtEffectCollider] No music playing, returning Perfect timing");
            return RhythmManager.RhythmTiming.Perfect;
        }

        Debug.LogWarning("[PdAtEffectCollider] GetCurrentRhythmTiming() is a placeholder method!");
        return currentTiming;
    }

    /// <summary>
    /// ダメージを与えるターゲットのタグを確認するメソッド
    /// </summary>
    private bool CanDamageTarget(GameObject target)
    {
        if (target == null) return false;

        // With the defaults, a Player-tagged object is rejected by enablePlayerDamage even though
        // "Player" is in damageableTags.
        bool isEnemy = target.CompareTag("Enemy");
        bool isPlayer = target.CompareTag("Player");

        // エネミーへのダメージが無効、プレイヤーへのダメージがさらに無効、または設定に基づいてフィルタリング
        if ((isEnemy && !enableEnemyDamage) || 
            (isPlayer && !enablePlayerDamage))
        {
            return false;
        }

        // ダメージを受けるタグ一覧に含まれているか確認
        return damageableTags.Any(tag => target.CompareTag(tag));
    }

    /// <summary>
    /// ダメージ値を直接設定するメソッド
    /// </summary>
    public void SetDamage(float newDamage)
    {
        // Not range-checked; the value feeds CalculateDamage before any scaling.
        damage = newDamage;
    }

    /// <summary>
    /// 現在のダメージ値を取得するメソッド
    /// </summary>
    public float GetDamage()
    {
        return damage;
    }

    /// <summary>
    /// リズムタイミングに応じてダメージを計算
    /// </summary>
    private float CalculateDamage(RhythmManager.RhythmTiming timing)
    {
        float baseDamage = damage;

        // プレイヤーが右クリック中かどうかを確認
        PlayerController playerController = FindFirstObjectByType<PlayerController>();
        // The first PlayerController in the scene is looked up on every call, whatever object was
        // hit.
        if (playerController != null && playerController.isRightClicking)
        {
            // 右クリック中はダメージを1/30に減少
            baseDamage /= 30f;
        }

        // With damage 10: Perfect 15, Good 12, Miss 8, any other value 10; while right-clicking,
        // 10/30 ≈ 0.333, so Perfect gives 0.5.
        switch (timing)
        {
            case RhythmManager.RhythmTiming.Perfect:
                return baseDamage * 1.5f; // パーフェクト時は1.5倍のダメージ
            case RhythmManager.RhythmTiming.Good:
                return baseDamage * 1.2f; // グッド時は1.2倍のダメージ
            case RhythmManager.RhythmTiming.Miss:
                return baseDamage * 0.8f; // ミス時は通常の0.8倍
            default:
                return baseDamage;
        }
    }

    /// <summary>
    /// ヒットエフェクトのスポーン
    /// </summary>
    private void SpawnHitEffect(Vector2 position, RhythmManager.RhythmTiming timing)
    {
        // 通常のヒットエフェクト
        if (hitEffectPrefab != null)
        {
            // Spawned effects are neither parented nor destroyed here.
            Instantiate(hitEffectPrefab, position, Quaternion.identity);
            Debug.Log($"[PdAtEffectCollider] Hit effect spawned at {position}");
        }

        // パーフェクトタイミングで追加のヒットエフェクト
        if (timing == RhythmManager.RhythmTiming.Perfect && perfectHitEffectPrefab != null)
        {
            // On Perfect this instance is spawned in addition to the normal one, at the same
            // position.
            Instantiate(perfectHitEffectPrefab, position, Quaternion.identity);
            Debug.Log("[PdAtEffectCollider] Perfect hit effect spawned");
        }
    }

    /// <summary>
    /// ノックバック力に影響を与えるメソッド
    /// </summary>
    private Vector2 CalculateKnockbackDirection(Transform targetTransform, RhythmManager.RhythmTiming timing)
    {
        // ターゲットとエフェクトの位置から方向ベクトルを計算
        Vector2 direction = (targetTransform.position - transform.position).normalized;
        
        // タイミングに応じたノックバック力を掛ける
        float timingMultiplier = GetKnockbackMultiplierByTiming(timing);
        // Uses the timing of the hit, the same one the damage is calculated from.
        return direction * (knockbackForce * timingMultiplier);
    }

    /// <summary>
    /// ノックバック力を調整するメソッド
    /// </summary>
    private float AdjustKnockbackIntensity(float baseKnockback, RhythmManager.RhythmTiming timing)
    {
        // タイミングに基づくノックバック倍率
        float multiplier = 1f;
        
        switch (timing)
        {
            case RhythmManager.RhythmTiming.Perfect:
                multiplier = 1.5f;
                break;
            case RhythmManager.RhythmTiming.Good:
                multiplier = 1.0f;
                break;
            case RhythmManager.RhythmTiming.Miss:
                multiplier = 0.5f;
                break;
        }

        // Same multipliers as GetKnockbackMultiplierByTiming, with any other timing left at 1;
        // base 10 with Miss gives 5.
        float result = baseKnockback * multiplier;

        // デバッグログ
        Debug.Log("[PdAtEffectCollider] Knockback Intensity Calculation:");
        Debug.Log($"- Base Knockback: {baseKnockback}");
        Debug.Log($"- Timing: {timing}");
        Debug.Log($"- Multiplier: {multiplier}");
        Debug.Log($"- Adjusted Knockback: {result}");

        return result;
    }

    /// <summary>
    /// The float parameter shadows the knockbackForce field. With defaults, a Miss push of 5 stays
    /// 5 after the clamp, and a Perfect push from a base of 20 (30) is cut to 20. A zero direction
    /// still gives no push.
    /// </summary>
    private void ApplyKnockback(Rigidbody2D targetRigidbody, Vector2 knockbackDirection, float knockbackForce)
    {
        if (targetRigidbody == null)
        {
            Debug.LogWarning("[PdAtEffectCollider] Rigidbody2D is null. Cannot apply knockback.");
            return;
        }

        // ノックバック力を最小-最大の範囲内に制限
        float constrainedKnockbackForce = Mathf.Clamp(knockbackForce, minKnockbackForce, maxKnockbackForce);

        // 物理的な影響を保障するための設定
        targetRigidbody.mass = enemyMass;
        // Mass and damping overwrite whatever the target had, so the same impulse moves every
        // enemy alike.
        targetRigidbody.linearDamping = enemyLinearDrag;
        targetRigidbody.angularDamping = enemyAngularDrag;

        // 既存の速度をリセット
        targetRigidbody.linearVelocity = Vector2.zero;
        // Clearing velocity first makes the impulse alone set the motion: with mass 1, an impulse
        // of 15 gives a speed of 15 units per second.
        targetRigidbody.angularVelocity = 0f;

        // より明確なノックバック
        targetRigidbody.AddForce(knockbackDirection * constrainedKnockbackForce, ForceMode2D.Impulse);

        Debug.Log("[PdAtEffectCollider] Knockback Details:");
        Debug.Log($"- Target Object: {targetRigidbody.gameObject.name}");
        Debug.Log($"- Knockback Force: {constrainedKnockbackForce}");
        Debug.Log($"- Knockback Direction: {knockbackDirection}");
        Debug.Log($"- Mass: {targetRigidbody.mass}");
        Debug.Log($"- Linear Drag: {targetRigidbody.linearDamping}");
        Debug.Log($"- Resulting Velocity: {targetRigidbody.linearVelocity}");
    }

    // ノックバック処理を共通化
    private void ApplyKnockback(Collider2D other, RhythmManager.RhythmTiming currentTiming)
    {
        // Only the Rigidbody2D on the collider's own object is used. The vector from
        // CalculateKnockbackDirection is already scaled by force and multiplier; normalizing it
        // strips that scale, so the multiplier is applied once below. Normalizing also restores
        // unit length when dropping z shortened it, while coincident positions stay zero.
        Rigidbody2D targetRigidbody = other.GetComponent<Rigidbody2D>();
        if (targetRigidbody == null)
        {
            Debug.LogWarning($"[PdAtEffectCollider] No Rigidbody2D found on {other.gameObject.name}");
            return;
        }

        // ノックバック方向の計算を確実に行う（単位ベクトル）
        Vector2 knockbackDirection = CalculateKnockbackDirection(other.transform, currentTiming).normalized;
        
        // タイミングに応じてノックバック力を調整
        float timingMultiplier = GetKnockbackMultiplierByTiming(currentTiming);
        // The direction is a unit vector, so the force is applied once and then clamped: Perfect
        // with force 10 pushes with 15.
        float adjustedKnockbackForce = knockbackForce * timingMultiplier;

        // デバッグログ
        Debug.Log("[PdAtEffectCollider] Knockback Details:");
        Debug.Log($"- Direction: {knockbackDirection}");
        Debug.Log($"- Force: {adjustedKnockbackForce}");
        Debug.Log($"- Timing Multiplier: {timingMultiplier}");

        // ノックバック適用
        ApplyKnockback(targetRigidbody, knockbackDirection, adjustedKnockbackForce);
    }

    // Gizmos描画
    private void OnDrawGizmos()
    {
        // Drawn only in play mode, from the knockbackDirection field rather than from any hit's
        // locals.
        if (Application.isPlaying)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawRay(transform.position, knockbackDirection * knockbackForce);
        }
    }

    // タイミングによるノックバック倍率
    private float GetKnockbackMultiplierByTiming(RhythmManager.RhythmTiming timing)
    {
        // Any timing outside the three listed cases keeps a multiplier of 1.
        switch (timing)
        {
            case RhythmManager.RhythmTiming.Perfect:
                return 1.5f;
            case RhythmManager.RhythmTiming.Good:
                return 1.0f;
            case RhythmManager.RhythmTiming.Miss:
                // ミス時にはノックバック倍率を下げる
                return 0.5f;
            default:
                return 1f;
        }
    }

    /// <summary>
    /// エネミーへのダメージ処理
    /// </summary>
    private void ProcessEnemyDamage(Collider2D other, RhythmManager.RhythmTiming currentTiming)
    {
        // より詳細なデバッグログ
        Debug.Log($"[PdAtEffectCollider] Processing Damage for Object: {other.gameObject.name}");
        // The local currentTiming parameter shadows the field of the same name.
        Debug.Log($"- Object Tag: {other.gameObject.tag}");
        Debug.Log($"- Layer: {LayerMask.LayerToName(other.gameObject.layer)}");

        // ChordGame.Enemies名前空間のEnemyHealthを使用
        EnemyHealth enemyHealth = other.GetComponent<EnemyHealth>();
        
        // 直接コンポーネント参照を見つけられない場合の詳細な試行
        if (enemyHealth == null)
        {
            // Fallback order: the parent chain (which includes the object itself), then children;
            // the first EnemyHealth found is used.
            Debug.LogWarning($"[PdAtEffectCollider] No EnemyHealth component found on {other.gameObject.name}");
            
            // 親オブジェクトやコンポーネント探索
            enemyHealth = other.GetComponentInParent<EnemyHealth>();
            if (enemyHealth == null)
            {
                enemyHealth = other.GetComponentInChildren<EnemyHealth>();
            }
        }

        // EnemyHealthが見つかった場合
        if (enemyHealth != null)
        {
            // Damage is computed again here from the timing, so the right-click lookup runs again.
            // Then damage, hit effect and Rigidbody2D knockback are applied in that order.
            Debug.Log($"[PdAtEffectCollider] EnemyHealth found successfully on {other.gameObject.name}");
            
            // ダメージ計算
            float calculatedDamage = CalculateDamage(currentTiming);

            // ダメージログ
            Debug.Log($"[PdAtEffectCollider] Damage dealing details:");
            Debug.Log($"- Target: {other.name}");
            Debug.Log($"- Damage: {calculatedDamage}");
            Debug.Log($"- Timing: {currentTiming}");

            // ダメージ適用
            enemyHealth.TakeDamage(calculatedDamage);

            // ヒットエフェクトを生成
            SpawnHitEffect(other.transform.position, currentTiming);

            // ノックバック適用
            ApplyKnockback(other, currentTiming);
        }
        else
        {
            Debug.LogError($"[PdAtEffectCollider] CRITICAL: Cannot find EnemyHealth component on {other.gameObject.name}");
        }
    }

    /// <summary>
    /// トリガーに入った際の処理
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // デバッグログ：接触したオブジェクトの情報
        Debug.Log($"[PdAtEffectCollider] Trigger entered by: {other.gameObject.name}");
        // The timing is only read after the tag gate, so rejected targets log nothing about
        // timing.
        Debug.Log("- Damageable Tags: " + string.Join(", ", damageableTags));
        Debug.Log($"- Target Tag: {other.gameObject.tag}");
        // CanDamageTarget has no side effects, so this logged value matches the check below.
        Debug.Log($"- Can Damage Target: {CanDamageTarget(other.gameObject)}");

        // ダメージを与えることができるターゲットかを確認
        if (!CanDamageTarget(other.gameObject))
        {
            Debug.Log($"[PdAtEffectCollider] Target {other.gameObject.name} cannot be damaged.");
            return;
        }

        // 現在のリズムタイミングを取得
        RhythmManager.RhythmTiming currentTiming = GetCurrentRhythmTiming();

        // ダメージを計算
        float calculatedDamage = CalculateDamage(currentTiming);

        // ノックバック方向の計算
        Vector2 knockbackDirection = CalculateKnockbackDirection(other.transform, currentTiming);

        // プレイヤーオブジェクトから `PlayerHealth` と `EnemyHealth` の両方を試みる
        PlayerHealth playerHealth = other.gameObject.GetComponent<PlayerHealth>();
        // Both components are looked up only on the collider's own object.
        EnemyHealth enemyHealth = other.gameObject.GetComponent<EnemyHealth>();

        // `PlayerController` 経由で `TakeDamage` を試みる
        PlayerController playerController = FindFirstObjectByType<PlayerController>();
        // Only for a player target without its own PlayerHealth, so an enemy hit spares the player
        // and a player target is damaged once.
        if (playerController != null && playerHealth == null && other.CompareTag("Player"))
        {
            // TakeDamage is called on the scene's first PlayerController, with the damage computed
            // above.
            playerController.TakeDamage(calculatedDamage);
        }

        // PlayerHealth が存在する場合のダメージ処理
        if (playerHealth != null)
        {
            // PlayerHealth wins when an object has both components. It receives the scaled
            // direction, whose length with defaults is knockbackForce times the multiplier, e.g.
            // 15 on Perfect; this branch adds no Rigidbody2D knockback.
            playerHealth.TakeDamage(calculatedDamage, knockbackDirection);

            // ヒットエフェクトのスポーン
            SpawnHitEffect(other.gameObject.transform.position, currentTiming);
        }
        // EnemyHealth が存在する場合のダメージ処理
        else if (enemyHealth != null)
        {
            // Only the collider and timing are passed on; ProcessEnemyDamage computes damage and
            // direction again itself.
            ProcessEnemyDamage(other, currentTiming);
        }
        // どちらのコンポーネントもない場合の警告
        else
        {
            // Such targets passed the tag check but get neither damage, effect nor knockback.
            Debug.LogWarning($"[PdAtEffectCollider] No health component found on {other.gameObject.name}");
        }
    }
}
