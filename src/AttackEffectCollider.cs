/*
 * Turns a trigger hit on an enemy into damage, knockback and spawned effects, all scaled by the
 * rhythm judgement at the moment of contact. Awake finds the RhythmManager, a looping music
 * AudioSource and a NoteComparer, then adds a trigger collider; Update keeps isTrackPlaying in
 * step with that music source. On OnTriggerEnter2D the live judgement is read (forced to Miss when
 * there is no manager, no music or no judgement), the target's EnemyHealth is located, and damage,
 * clamped knockback and hit effects follow from that single judgement. Separate public calls
 * compute a stamina cost per judgement, and tint and scale an interval effect from NoteComparer's
 * last interval difference.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Melanchall.DryWetMidi.Interaction;

/// <summary>
/// リズム判定に応じて、敵にダメージとノックバックを与える攻撃エフェクトのコライダー
/// </summary>
public class AttackEffectCollider : MonoBehaviour
{
    // ノックバック力を調整するための変数
    [SerializeField] private float knockbackForce = 10f;
    
    // ノックバック力の上限と下限を設定
    [SerializeField] private float maxKnockbackForce = 20f;
    /// <summary>
    /// These bound the judgement-adjusted force in ApplyKnockback: with knockbackForce 10 a Miss
    /// gives 10 × 0.2 = 2, which stays at 2, while with knockbackForce 20 a Perfect gives 30 and is
    /// cut to 20.
    /// </summary>
    [SerializeField] private float minKnockbackForce = 2f;
    
    // 敵のRigidbody2Dプロパティにデフォルト値を設定
    [SerializeField] private float enemyMass = 1f;
    /// <summary>
    /// Written onto every hit enemy's Rigidbody2D in ApplyKnockback, replacing whatever mass and
    /// damping it had, so each enemy reacts to a push with these values rather than its own.
    /// </summary>
    [SerializeField] private float enemyLinearDrag = 0.5f;
    [SerializeField] private float enemyAngularDrag = 0.1f;

    // プレイヤーの攻撃エフェクトを判定するレイヤーを指定
    [SerializeField] private LayerMask enemyLayer;
    
    // パフェクトヒットエフェクトのプレハブを設定
    [SerializeField] private GameObject perfectHitEffectPrefab;
    /// <summary>
    /// Spawned on every damaging hit, at the first reported contact point or else at the enemy's
    /// position; perfectHitEffectPrefab above is spawned in addition only on Perfect, and is also
    /// the prefab that ShowIntervalEffect tints.
    /// </summary>
    [SerializeField] private GameObject hitEffectPrefab;
    [SerializeField] private GameObject effectPrefab;
    
    // コライダーの設定
    [Header("コライダー設定")]
    [SerializeField] private bool useBoxCollider = true;
    /// <summary>
    /// If both flags are true, SetupCollider builds only the box; if both are false, no collider is
    /// added and attackCollider stays null.
    /// </summary>
    [SerializeField] private bool useCircleCollider = false;
    [SerializeField] private Vector2 boxColliderSize = new Vector2(1f, 1f);
    [SerializeField] private float circleColliderRadius = 0.5f;

    // 現在のコライダー
    private Collider2D attackCollider;
    
    // ノックバック計算用の変数
    private Vector2 knockbackDirection;
    
    // RhythmManagerへの参照
    private RhythmManager rhythmManager;
    /// <summary>
    /// Chosen once in Awake by FindMusicAudioSource and never searched for again, so a music source
    /// that appears later is not picked up.
    /// </summary>
    private AudioSource musicAudioSource;
    private RhythmManager.RhythmJudgement lastFrameJudgement;
    
    // 曲再生状態の追跡
    private bool isTrackPlaying = false;
    
    /// <summary>
    /// Holds the last value produced by CalculateStaminaCostByTiming and is what GetStaminaCost
    /// returns; it is 0 until the first calculation.
    /// </summary>
    private float currentStaminaCost;

    // スタミナ設定
    [Header("スタミナ設定")]
    [SerializeField] private float baseStaminaCost = 10f;
    /// <summary>
    /// These multiply baseStaminaCost: with the default 10, Perfect costs 8, Bad 12, Miss 14, and
    /// any other judgement costs 10.
    /// </summary>
    [SerializeField] private float perfectTimingStaminaCostMultiplier = 0.8f;
    [SerializeField] private float badTimingStaminaCostMultiplier = 1.2f;
    [SerializeField] private float missTimingStaminaCostMultiplier = 1.4f;

    // 現在のタイミングタイプ
    private TimingType currentTimingType;

    // ダメージ計算用の設定
    [Header("ダメージ倍率設定")]
    [SerializeField] private float baseDamage = 10f;  // 基本ダメージ
    /// <summary>
    /// With baseDamage 10 these give Perfect 20, Bad 8 and Miss 5; any other judgement, such as
    /// Good, deals the base 10.
    /// </summary>
    [SerializeField] private float perfectDamageMultiplier = 2f;  // Perfect判定時のダメージ倍率
    [SerializeField] private float badDamageMultiplier = 0.8f;    // Bad判定時のダメージ倍率
    [SerializeField] private float missDamageMultiplier = 0.5f;   // Miss判定時のダメージ倍率

    // タイミングタイプを定義
    private enum TimingType
    {
        Perfect,
        Good,
        Bad,
        Miss
    }

    // パブリック参照
    public GameObject perfectEffectPrefab;  // パフェクトエフェクトのプレハブ
    /// <summary>
    /// Set from outside through SetRhythmJudgement and read only in OnTriggerEnter2D to log a
    /// mismatch; damage, knockback and effects use the live judgement instead.
    /// </summary>
    private RhythmManager.RhythmJudgement currentJudgement = RhythmManager.RhythmJudgement.Miss;

    [Tooltip("NoteComparerへの参照")]
    [SerializeField] private NoteComparer noteComparer;

    /// <summary>
    /// Serializable so that lists of it show in the Inspector; GetMidiNoteEventsFromNoteComparer
    /// can read NoteComparer's list only when that list holds this exact nested type.
    /// </summary>
    [System.Serializable]
    public class NoteEvent
    {
        public int midiNote;
        public Vector3 Position;
    }

    /// <summary>
    /// Starts empty and is replaced as a whole by SetMidiNoteEvents, never appended to.
    /// </summary>
    private List<NoteEvent> midiNoteEvents = new List<NoteEvent>();

    private void Awake()
    {
        // RhythmManagerを取得
        rhythmManager = FindFirstObjectByType<RhythmManager>();
        if (rhythmManager == null)
        {
            Debug.LogError("[AttackEffectCollider] RhythmManager not found in the scene!");
        }

        // 音楽再生用AudioSourceを取得
        musicAudioSource = FindMusicAudioSource();
        // Seeding the flag here lets a track that is already playing count before the first Update
        // runs; it needs the music source found on the line above.
        isTrackPlaying = musicAudioSource != null && musicAudioSource.isPlaying;

        // NoteComparerを取得
        if (noteComparer == null)
        {
            // The scene search runs only when the Inspector left the reference empty, so a
            // serialized NoteComparer is kept.
            noteComparer = FindFirstObjectByType<NoteComparer>();
            if (noteComparer == null)
            {
                Debug.LogWarning("[AttackEffectCollider] NoteComparer not found in the scene!");
            }
            else
            {
                Debug.Log($"[AttackEffectCollider] NoteComparer found: {noteComparer.name}");
            }
        }

        // オブジェクトの初期値をログに記録
        LogInitialValues();

        // コライダーの初期化
        SetupCollider();
        Debug.Log($"[AttackEffectCollider] Collider setup complete. Box: {useBoxCollider}, Circle: {useCircleCollider}");
    }

    // オブジェクトの初期値をログに記録するメソッド
    private void LogInitialValues()
    {
        Debug.Log($"[AttackEffectCollider] Object Name: {gameObject.name}");
        Debug.Log($"[AttackEffectCollider] Is Prefab Instance: {gameObject.scene.name == ""}");
        
        // シーンのパスを取得
        string scenePath = gameObject.scene.path;
        Debug.Log($"[AttackEffectCollider] Scene Path: {scenePath}");
    }

    /// <summary>
    /// Returns the first AudioSource whose clip name contains "Music" (case-sensitive), loops and
    /// has a volume above zero; it does not require the source to be playing.
    /// FindObjectsSortMode.None leaves the order undefined, so when several sources match, which
    /// one wins is not fixed.
    /// </summary>
    private AudioSource FindMusicAudioSource()
    {
        // シーン内のすべてのAudioSourceを検索
        AudioSource[] audioSources = FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
        
        foreach (var source in audioSources)
        {
            // 音楽を再生しているAudioSourceを見つける
            if (source.clip != null && 
                source.clip.name.Contains("Music") && 
                source.loop &&
                source.volume > 0f)
            {
                Debug.Log($"[AttackEffectCollider] Found music AudioSource: {source.name}");
                return source;
            }
        }
        
        Debug.LogWarning("[AttackEffectCollider] No suitable AudioSource found for music playback");
        return null;
    }
    
    private void OnDestroy()
    {
    }

    /// <summary>
    /// Runs once from Awake while attackCollider is still null, so the Destroy branch matters only
    /// if it is called again. The new collider is added next to any colliders already on the
    /// object, and is made a trigger so that it reports OnTriggerEnter2D instead of pushing bodies.
    /// </summary>
    private void SetupCollider()
    {
        // 既存のコライダーを削除
        if (attackCollider != null)
        {
            Destroy(attackCollider);
        }

        // 指定されたタイプのコライダーを作成
        if (useBoxCollider)
        {
            BoxCollider2D boxCollider = gameObject.AddComponent<BoxCollider2D>();
            boxCollider.size = boxColliderSize;
            attackCollider = boxCollider;
        }
        else if (useCircleCollider)
        {
            CircleCollider2D circleCollider = gameObject.AddComponent<CircleCollider2D>();
            circleCollider.radius = circleColliderRadius;
            attackCollider = circleCollider;
        }

        // コライダーをトリガーに設定
        if (attackCollider != null)
        {
            attackCollider.isTrigger = true;
        }
    }

    // 判定結果を設定するメソッド
    public void SetRhythmJudgement(RhythmManager.RhythmJudgement judgement)
    {
        currentJudgement = judgement;
        Debug.Log($"[AttackEffectCollider] Rhythm Judgement set to: {judgement}");
    }

    /// <summary>
    /// タイミングに応じたスタミナ消費量を計算するメソッド
    /// </summary>
    /// <param name="judgement">リズム判定結果</param>
    /// <param name="attackEffectPrefab">攻撃エフェクトのプレハブ</param>
    /// <returns>スタミナ消費量</returns>
    public float CalculateStaminaCostByTiming(RhythmManager.RhythmJudgement judgement, GameObject attackEffectPrefab)
    {
        // AttackEffectColliderの設定を取得
        if (attackEffectPrefab.GetComponent<AttackEffectCollider>() != null)
        {
            // Starts from baseStaminaCost (set by SetStaminaCost); the result is kept in
            // currentStaminaCost for GetStaminaCost.
            float baseCost = baseStaminaCost;  // ベースコスト
            // The prefab is only checked for having the component; the costs come from this
            // instance's baseStaminaCost and multipliers, not from the prefab's own values. Good,
            // None and any other judgement fall to default and cost the base unchanged.
            switch (judgement)
            {
                case RhythmManager.RhythmJudgement.Perfect:
                    return currentStaminaCost = baseCost * perfectTimingStaminaCostMultiplier;
                case RhythmManager.RhythmJudgement.Bad:
                    return currentStaminaCost = baseCost * badTimingStaminaCostMultiplier;
                case RhythmManager.RhythmJudgement.Miss:
                    return currentStaminaCost = baseCost * missTimingStaminaCostMultiplier;
                default:
                    return currentStaminaCost = baseCost;
            }
        }

        // Reached only when the prefab has no AttackEffectCollider; a fixed 10 is used whatever
        // the judgement or SetStaminaCost.
        Debug.LogWarning("AttackEffectColliderが見つかりません。デフォルトのスタミナ消費を使用します。");
        return currentStaminaCost = 10f;  // プレハブにAttackEffectColliderがない場合のデフォルト値
    }

    /// <summary>
    /// Reacts only to changes of isPlaying, so each start or stop logs once; a paused source also
    /// reads as not playing, which makes every hit a Miss until playback resumes.
    /// </summary>
    private void Update()
    {
        // 音楽AudioSourceの再生状態を確認
        if (musicAudioSource != null)
        {
            // 曲の再生状態を追跡
            bool currentPlayingState = musicAudioSource.isPlaying;
            
            // 再生状態が変化した場合のみ更新
            if (currentPlayingState != isTrackPlaying)
            {
                isTrackPlaying = currentPlayingState;
                
                if (isTrackPlaying)
                {
                    Debug.Log("[AttackEffectCollider] Track started, enabling timing tracking");
                }
                else
                {
                    Debug.Log("[AttackEffectCollider] Track stopped, disabling timing tracking");
                }
            }
        }
        else
        {
            // 音楽AudioSourceが見つからない場合は再生していないとみなす
            isTrackPlaying = false;
        }
    }

    /// <summary>
    /// Never returns None: the missing manager, no music and None cases are each mapped to Miss, so
    /// the switches downstream see only real judgements.
    /// </summary>
    private RhythmManager.RhythmJudgement GetCurrentRhythmJudgement()
    {
        if (rhythmManager == null)
        {
            Debug.LogWarning("[AttackEffectCollider] RhythmManager not set, returning Miss judgement");
            Debug.Log("[AttackEffectCollider] RhythmManager is null, returning Miss judgement");
            return RhythmManager.RhythmJudgement.Miss;
        }

        // isTrackPlaying is set in Awake and then updated in Update, and only while musicAudioSource
        // is set. While it is null, this branch always returns Miss.
        if (!isTrackPlaying)
        {
            Debug.Log("[AttackEffectCollider] No music playing, returning Miss judgement");
            Debug.Log("[AttackEffectCollider] Music is not playing, returning Miss judgement");
            return RhythmManager.RhythmJudgement.Miss;
        }

        // Queried on every call, so the value reflects the manager's state in the frame of the
        // trigger contact.
        var currentJudgement = rhythmManager.GetLatestRhythmJudgement();
        
        if (currentJudgement == RhythmManager.RhythmJudgement.None)
        {
            Debug.Log("[AttackEffectCollider] No valid rhythm judgement, returning Miss judgement");
            Debug.Log("[AttackEffectCollider] No valid rhythm judgement, returning Miss judgement");
            return RhythmManager.RhythmJudgement.Miss;
        }

        Debug.Log($"[AttackEffectCollider] Latest Rhythm Judgement: {currentJudgement}");
        Debug.Log($"[AttackEffectCollider] Current Rhythm Judgement: {currentJudgement}");
        return currentJudgement;
    }

    /// <summary>
    /// The judgement is sampled before any filtering, so contacts with non-enemy objects also query
    /// RhythmManager. Only objects that are tagged Enemy and on a layer in enemyLayer are damaged,
    /// and both checks must pass. The one sampled judgement drives damage, knockback and the
    /// Perfect effect, so they agree within a hit.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // トリガー侵入時のタイミングで判定を取得
        var currentDetectionJudgement = GetCurrentRhythmJudgement();

        Debug.Log($"[AttackEffectCollider] Trigger Judgement: {currentJudgement}");
        Debug.Log($"[AttackEffectCollider] Current RhythmManager Judgement: {currentDetectionJudgement}");

        // 判定の整合性をチェック
        if (currentJudgement != currentDetectionJudgement)
        {
            // A mismatch only logs a warning; the live RhythmManager value is still the one used.
            Debug.LogWarning($"[AttackEffectCollider] Judgement mismatch detected! Trigger Judgement: {currentJudgement}, RhythmManager Judgement: {currentDetectionJudgement}");
        }

        // プラットフォームなどの非エネミーオブジェクトは無視
        if (!other.CompareTag("Enemy"))
        {
            return;
        }

        Debug.Log("[AttackEffectCollider] Trigger entered!");
        Debug.Log($"[AttackEffectCollider] Triggered Object: {other.gameObject.name}");
        Debug.Log($"[AttackEffectCollider] Triggered Object Layer: {other.gameObject.layer}");
        Debug.Log($"[AttackEffectCollider] Enemy Layer Mask: {enemyLayer.value}");
        Debug.Log($"[AttackEffectCollider] Layer Match Check: {((enemyLayer.value & (1 << other.gameObject.layer)) != 0)}");

        // ビットワイズAND演算子を使用して正確なレイヤーマスク判定
        int layerMask = 1 << other.gameObject.layer;
        // Example: an object on layer 8 gives 1 << 8 = 256, so the check passes only when bit 8 of
        // enemyLayer is set.
        if ((enemyLayer.value & layerMask) != 0)
        {
            Debug.Log($"[AttackEffectCollider] Enemy layer detected: {other.gameObject.name}");

            // EnemyHealthコンポーネントの取得
            ChordGame.Enemies.EnemyHealth enemyHealth = null;

            // オブジェクト上の全てのコンポーネントをリストアップ
            Component[] components = other.GetComponents<Component>();
            Debug.Log("[AttackEffectCollider] All Components:");
            foreach (Component comp in components)
            {
                Debug.Log($"- {comp.GetType().FullName}");
            }

            // まずはオブジェクトに直接アタッチされているか確認
            enemyHealth = other.GetComponent<ChordGame.Enemies.EnemyHealth>();
            // The search order is the collider's own object, then its parents, then its children,
            // and last a scan of every EnemyHealth in the scene for one on the same GameObject;
            // the first found is used.
            if (enemyHealth == null)
            {
                // 親オブジェクトを探す
                enemyHealth = other.GetComponentInParent<ChordGame.Enemies.EnemyHealth>();
            }
            if (enemyHealth == null)
            {
                // 子供オブジェクトを探す
                enemyHealth = other.GetComponentInChildren<ChordGame.Enemies.EnemyHealth>();
            }
            if (enemyHealth == null)
            {
                // シーン内の全EnemyHealthから検索
                foreach (var eh in FindObjectsByType<ChordGame.Enemies.EnemyHealth>(FindObjectsSortMode.None))
                {
                    if (eh.gameObject == other.gameObject)
                    {
                        enemyHealth = eh;
                        break;
                    }
                }
            }

            if (enemyHealth != null)
            {
                Debug.Log($"[AttackEffectCollider] EnemyHealth found successfully on {other.gameObject.name}");
                
                // 判定に応じたダメージ計算
                float finalDamage = CalculateDamageByJudgement(baseDamage, currentDetectionJudgement);
                
                // デバッグ用：ダメージ計算の詳細をログ出力
                Debug.Log($"[AttackEffectCollider] Damage dealing successful:");
                Debug.Log($"- Target: {other.name}");
                Debug.Log($"- Base Damage: {baseDamage}");
                Debug.Log($"- Adjusted Damage: {finalDamage}");
                Debug.Log($"- Current Judgement: {currentDetectionJudgement}");

                // Damage is applied before knockback and effects; if TakeDamage destroys the
                // enemy, the rest of this call still runs because Unity defers object destruction
                // to the end of the frame.
                enemyHealth.TakeDamage(finalDamage);
                Debug.Log($"[AttackEffectCollider] Damage dealt successfully to {other.name}");

                // ノックバック方向の計算
                knockbackDirection = CalculateKnockbackDirection(transform, other.transform);
                
                // ノックバック強度の調整
                float adjustedKnockback = AdjustKnockbackIntensity(knockbackForce, currentDetectionJudgement);
                
                // 敵のRigidbodyにノックバックを適用
                Rigidbody2D targetRigidbody = other.GetComponent<Rigidbody2D>();
                // The Rigidbody2D is looked for only on the collider's own object, unlike
                // EnemyHealth, so a body that sits on a parent gets no knockback.
                if (targetRigidbody != null)
                {
                    ApplyKnockback(targetRigidbody, knockbackDirection, adjustedKnockback);
                }
                else
                {
                    Debug.LogWarning($"[AttackEffectCollider] No Rigidbody2D found on {other.gameObject.name}. Knockback cannot be applied.");
                }

                // エフェクト生成
                if (currentDetectionJudgement == RhythmManager.RhythmJudgement.Perfect && perfectHitEffectPrefab != null)
                {
                    // The Perfect effect appears at the enemy's position and is not destroyed
                    // here, so its own lifetime has to end it.
                    Instantiate(perfectHitEffectPrefab, other.transform.position, Quaternion.identity);
                    Debug.Log("[AttackEffectCollider] Perfect hit effect spawned");
                }
                
                // 命中位置の情報を取得してヒットエフェクトを生成
                ContactPoint2D[] contacts = new ContactPoint2D[1];
                // GetContacts fills at most one entry because the array has length 1, and returns
                // how many it wrote.
                int contactCount = attackCollider.GetContacts(contacts);
                // If no contact was written, the enemy's position is used for the hit effect.
                if (contacts.Length > 0)
                {
                    Vector2 hitPosition = contactCount > 0 ? contacts[0].point : (Vector2)other.transform.position;
                    
                    // 位置ベースでのエフェクト生成
                    if (hitEffectPrefab != null)
                    {
                        // On a Perfect this spawns in addition to the Perfect effect, so two
                        // effects appear for one hit.
                        Instantiate(hitEffectPrefab, hitPosition, Quaternion.identity);
                        Debug.Log($"[AttackEffectCollider] Hit effect spawned at {hitPosition}");
                    }
                }
            }
            else
            {
                // EnemyHealthコンポーネントが見つからない場合のエラーログ
                Debug.LogError($"[AttackEffectCollider] CRITICAL: No EnemyHealth component found on {other.name}");
                Debug.LogError($"- Object Type: {other.gameObject.GetType()}");
                Debug.LogError($"- Parent Object: {(other.transform.parent != null ? other.transform.parent.name : "No Parent")}");
                
                // デバッグのためにすべてのコンポーネントをリストアップ
                Debug.LogError("[AttackEffectCollider] Components on the object:");
                foreach (Component comp in components)
                {
                    Debug.LogError($"- {comp.GetType().FullName}");
                }

                // シーン内のすべてのEnemyHealthインスタンスを検索
                var allEnemyHealths = FindObjectsByType<ChordGame.Enemies.EnemyHealth>(FindObjectsSortMode.None);
                Debug.LogError($"[AttackEffectCollider] Total EnemyHealth components in scene: {allEnemyHealths.Length}");
                foreach (var eh in allEnemyHealths)
                {
                    Debug.LogError($"- Found EnemyHealth on: {eh.gameObject.name}");
                }
            }
        }
        else
        {
            // レイヤーマスクが一致しない場合のログ
            Debug.Log($"[AttackEffectCollider] Object not on enemy layer: {other.gameObject.name}, Current Layer: {LayerMask.LayerToName(other.gameObject.layer)}");
        }
    }

    /// <summary>
    /// The base is taken as an argument rather than read from the field; the initial 2 is
    /// overwritten in every switch branch, so it never reaches the caller.
    /// </summary>
    private float CalculateDamageByJudgement(float baseDamage, RhythmManager.RhythmJudgement judgement)
    {
        float calculatedDamage = 2f;
        
        switch (judgement)
        {
            case RhythmManager.RhythmJudgement.Perfect:
                calculatedDamage = baseDamage * perfectDamageMultiplier;
                break;
            case RhythmManager.RhythmJudgement.Bad:
                calculatedDamage = baseDamage * badDamageMultiplier;
                break;
            case RhythmManager.RhythmJudgement.Miss:
                calculatedDamage = baseDamage * missDamageMultiplier;
                break;
            default:
                calculatedDamage = baseDamage;
                break;
        }

        return calculatedDamage;
    }

    // ノックバック方向を計算するメソッド
    private Vector2 CalculateKnockbackDirection(Transform attackerTransform, Transform targetTransform)
    {
        // 攻撃者から敵への方向ベクトルを計算し、正規化
        Vector2 direction = (targetTransform.position - attackerTransform.position).normalized;
        
        // デバッグログ
        Debug.Log($"[AttackEffectCollider] Knockback Direction: {direction}");
        
        // The direction is built from 3D positions and then narrowed to Vector2: the attacker at
        // (0,0,0) and the enemy at (3,4,0) give (0.6,0.8); a z difference shortens the 2D vector
        // below length 1, and identical positions give a zero vector, so the impulse then does
        // nothing.
        return direction;
    }

    // ノックバック強度を調整するメソッド
    private float AdjustKnockbackIntensity(float baseKnockback, RhythmManager.RhythmJudgement judgement)
    {
        // 判定に応じてノックバック強度を調整
        float multiplier = 1f;
        
        // Good and any other judgement keep multiplier 1, so with knockbackForce 10 the results
        // are Perfect 15, Good 10, Bad 5 and Miss 2 before the clamp in ApplyKnockback.
        switch (judgement)
        {
            case RhythmManager.RhythmJudgement.Perfect:
                multiplier = 1.5f;  // パーフェクト判定時は強めに
                break;
            case RhythmManager.RhythmJudgement.Bad:
                multiplier = 0.5f;  // バッド判定時は弱めに
                break;
            case RhythmManager.RhythmJudgement.Miss:
                multiplier = 0.2f;  // ミス判定時はほぼノックバックなしに
                break;
        }

        // 基本ノックバック強度に倍率を適用
        float adjustedKnockback = baseKnockback * multiplier;
        
        // デバッグログ
        Debug.Log($"[AttackEffectCollider] Knockback Intensity Calculation:");
        Debug.Log($"- Base Knockback: {baseKnockback}");
        Debug.Log($"- Judgement: {judgement}");
        Debug.Log($"- Multiplier: {multiplier}");
        Debug.Log($"- Adjusted Knockback: {adjustedKnockback}");
        
        return adjustedKnockback;
    }

    // ノックバック適用メソッド
    private void ApplyKnockback(Rigidbody2D targetRigidbody, Vector2 knockbackDirection, float knockbackForce)
    {
        // Rigidbody2Dがnullの場合は処理を終了
        if (targetRigidbody == null)
        {
            Debug.LogWarning("[AttackEffectCollider] Rigidbody2D is null. Cannot apply knockback.");
            return;
        }

        // ノックバック力を上限・下限でクランプ
        float clampedKnockback = Mathf.Clamp(knockbackForce, minKnockbackForce, maxKnockbackForce);

        // 敵のRigidbody2Dプロパティを設定
        targetRigidbody.mass = enemyMass;
        // Mass is overwritten before the impulse is added, so the resulting speed change is force
        // ÷ enemyMass; with mass 1 and force 15 that is 15 units per second along the direction.
        targetRigidbody.linearDamping = enemyLinearDrag;
        targetRigidbody.angularDamping = enemyAngularDrag;

        // 敵の現在の速度をリセット
        targetRigidbody.linearVelocity = Vector2.zero;
        // Both velocities are zeroed first, so the push does not depend on how the enemy was
        // already moving.
        targetRigidbody.angularVelocity = 0f;

        // ノックバック力を適用
        targetRigidbody.AddForce(knockbackDirection * clampedKnockback, ForceMode2D.Impulse);

        // デバッグログ
        Debug.Log($"[AttackEffectCollider] Knockback Details:");
        Debug.Log($"- Target Object: {targetRigidbody.gameObject.name}");
        Debug.Log($"- Knockback Force: {clampedKnockback}");
        Debug.Log($"- Knockback Direction: {knockbackDirection}");
        Debug.Log($"- Mass: {targetRigidbody.mass}");
        Debug.Log($"- Linear Drag: {targetRigidbody.linearDamping}");
        Debug.Log($"- Resulting Velocity: {targetRigidbody.linearVelocity}");
    }

    // スタミナ消費量の設定
    public void SetStaminaCost(float cost)
    {
        // Takes effect on the next CalculateStaminaCostByTiming; until then GetStaminaCost keeps
        // returning the old result.
        baseStaminaCost = cost;
    }

    // スタミナ消費量の取得
    public float GetStaminaCost()
    {
        return currentStaminaCost;
    }

    // 現在のダメージを取得するパブリックプロパティ
    public float CurrentDamage
    {
        // Returns baseDamage only, with no judgement multiplier applied, so it is the value
        // CalculateDamageByJudgement starts from.
        get { return GetDamage(); }
    }

    // 現在のダメージを取得するメソッド
    private float GetDamage()
    {
        return baseDamage;
    }

    private void OnValidate()
    {
    }
    
    // Gizmos描画のオーバーライド
    private void OnDrawGizmos()
    {
        // プレイモードでのみ表示
        if (Application.isPlaying)
        {
            // ノックバック方向をギズモで可視化
            Gizmos.color = Color.red;
            // Draws the last hit's direction scaled by the unadjusted knockbackForce rather than
            // the clamped judgement force; before any hit the direction is zero and nothing shows.
            Gizmos.DrawRay(transform.position, knockbackDirection * knockbackForce);
        }
    }

    /// <summary>
    /// NoteComparer.csからMIDIノートイベントを直接取得するメソッド
    /// </summary>
    /// <returns>MIDIノートイベントのリスト</returns>
    private List<NoteEvent> GetMidiNoteEventsFromNoteComparer()
    {
        // Reads NoteComparer's non-public instance field by name through reflection, so if that
        // field is renamed this returns an empty list and logs an error. The as cast yields null
        // when the field is not a List of this nested NoteEvent type, which also ends in an empty
        // list; the result is never null.
        if (noteComparer != null)
        {
            try
            {
                // NoteComparerのmidiNoteEventsを直接取得
                var field = noteComparer.GetType().GetField(
                    "midiNoteEvents", 
                    System.Reflection.BindingFlags.NonPublic | 
                    System.Reflection.BindingFlags.Instance
                );

                if (field != null)
                {
                    var midiEvents = field.GetValue(noteComparer) as List<NoteEvent>;
                    Debug.Log($"MIDIノートイベント取得: {midiEvents?.Count ?? 0}件");
                    return midiEvents ?? new List<NoteEvent>();
                }
                else
                {
                    Debug.LogError("midiNoteEventsフィールドが見つかりません。");
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"MIDIノートイベント取得中にエラー: {ex.Message}");
            }
        }
        else
        {
            Debug.LogError("NoteComparerが設定されていません。");
        }

        return new List<NoteEvent>();
    }

    // MIDIノートイベントを手動で設定するメソッド
    public void SetMidiNoteEvents(List<NoteEvent> newMidiNoteEvents)
    {
        // Stores the caller's list itself, so later changes the caller makes to it show here; null
        // becomes a new empty list.
        Debug.Log($"[AttackEffectCollider] Manually setting MIDI Note Events. Count: {newMidiNoteEvents?.Count ?? 0}");
        midiNoteEvents = newMidiNoteEvents ?? new List<NoteEvent>();
    }

    // MIDIノートイベントを明示的に取得するメソッド
    public List<NoteEvent> GetMidiNoteEvents()
    {
        // Returns the internal list itself, so callers can change it in place.
        return midiNoteEvents;
    }

    /// <summary>
    /// NoteComparerのインターバル差に基づいてエフェクトを表示するメソッド
    /// </summary>
    public void OnAttack(NoteData attackNote)
    {
        // 判定情報が正しく渡されているか確認
        if (attackNote == null || noteComparer == null)
        {
            // Both the note and NoteComparer must be present, though the interval actually used is
            // NoteComparer's static LastIntervalDifference; attackNote only feeds the log.
            Debug.LogError("OnAttack: 必要な情報が不足しています。");
            return;
        }

        // インターバル情報をログ出力（デバッグ用）
        Debug.Log($"インターバル情報: 攻撃ノート={attackNote.midiNote}, 差={NoteComparer.LastIntervalDifference}");
        
        // エフェクトを表示する場合は、ShowIntervalEffectメソッドを呼び出す
        ShowIntervalEffect(Color.white, transform.position, NoteComparer.LastIntervalDifference);
    }

    /// <summary>
    /// インターバルに対応したエフェクト表示
    /// </summary>
    public void ShowIntervalEffect(Color effectColor, Vector3 effectPosition, int intervalDifference)
    {
        // インターバルの差から色を決定（0-11の範囲に正規化）
        int normalizedInterval = Math.Abs(NoteComparer.LastIntervalDifference % 12);

        // Get interval quality based on the interval difference
        string intervalQuality = GetIntervalQuality(normalizedInterval);

        // Map interval quality to a color
        Color intervalColor = intervalQuality switch
        {
            "Perfect Unison" => Color.white,
            "Perfect Octave" => Color.white,
            "Minor Second" => new Color(1.0f, 0.0f, 0.0f), // Red
            "Major Second" => new Color(1.0f, 0.5f, 0.0f), // Orange
            "Minor Third" => new Color(1.0f, 1.0f, 0.0f), // Yellow
            "Major Third" => new Color(0.5f, 1.0f, 0.0f), // Green-yellow
            "Perfect Fourth" => Color.green,
            "Tritone" => new Color(0.0f, 1.0f, 0.5f), // Green-cyan
            "Perfect Fifth" => Color.blue,
            "Minor Sixth" => new Color(0.5f, 0.0f, 1.0f), // Blue-purple
            "Major Sixth" => new Color(0.5f, 0.0f, 0.5f), // Purple
            "Minor Seventh" => new Color(1.0f, 0.0f, 0.5f), // Pink
            "Major Seventh" => new Color(1.0f, 0.75f, 0.8f), // Light pink
            "Minor Ninth" => Color.red,
            "Dissonant" => Color.gray,
            _ => Color.white
        };

        // The colour comes from NoteComparer.LastIntervalDifference reduced to 0–11; Math.Abs is
        // needed because C# % keeps the sign, so -14 % 12 = -2 → 2 → Major Second → orange, and 19
        // % 12 = 7 → Perfect Fifth → blue. The size below uses the intervalDifference argument
        // instead.
        Debug.Log($"インターバルエフェクト:\n  品質: {intervalQuality}\n  色: {intervalColor}");

        // エフェクトオブジェクトを表示
        if (perfectHitEffectPrefab != null)
        {
            // The tinted instance uses perfectHitEffectPrefab, the same prefab spawned on Perfect
            // hits.
            GameObject effectInstance = Instantiate(perfectHitEffectPrefab, effectPosition, Quaternion.identity);

            // エフェクトの子オブジェクトを含めて色を変更
            var renderers = effectInstance.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                if (renderer.material != null)
                {
                    // Reading renderer.material creates a per-instance material copy, so tinting
                    // one effect does not recolour the shared prefab material; the copy is
                    // destroyed with the effect.
                    renderer.material.color = intervalColor;
                    Destroy(renderer.material, 2f);
                }
            }

            // パーティクルシステムがある場合は色を変更（子オブジェクト含む）
            var particleSystems = effectInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in particleSystems)
            {
                // main is a struct accessor over the system's settings, so writing startColor
                // through this local copy still changes the particle system.
                var main = particleSystem.main;
                main.startColor = intervalColor;
            }

            // インターバル差によるサイズ変更
            float sizeMultiplier = 1f + (Mathf.Abs(intervalDifference) * 0.1f);
            // The scale grows by 10% per semitone of the raw argument, with no reduction to an
            // octave: a difference of 5 gives 1.5 and -14 gives 2.4, multiplied onto the prefab's
            // own scale.
            effectInstance.transform.localScale *= sizeMultiplier;

            // 一定時間後に消去
            Destroy(effectInstance, 2f);
        }
        else
        {
            Debug.LogWarning("エフェクトプレハブが設定されていません。");
        }
    }

    private string GetIntervalQuality(int intervalDifference)
    {
        // From ShowIntervalEffect this receives only 0–11; the returned names are matched there by
        // exact string, so a label changed here but not there falls to that switch's white
        // default, and any value not listed maps to Dissonant.
        return intervalDifference switch
        {
            0 => "Perfect Unison",
            7 => "Perfect Fifth",
            12 => "Perfect Octave",
            4 => "Major Third",
            3 => "Minor Third",
            5 => "Perfect Fourth",
            2 => "Major Second",
            9 => "Major Sixth",
            11 => "Major Seventh",
            1 => "Minor Second",
            6 => "Tritone",
            10 => "Minor Seventh",
            8 => "Minor Sixth",
            13 => "Minor Ninth",
            _ => "Dissonant"
        };
    }
}
