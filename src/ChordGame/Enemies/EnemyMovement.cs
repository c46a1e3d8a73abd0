/*
 * Drives an enemy that closes on the player, lunges and attacks in step with MIDI notes, and runs
 * a timed attack cycle. Start finds the Player-tagged object and the MidiRhythmLoader and caches
 * its notes; each Update checks whether any note starts within 0.1 s of the music time, moves the
 * enemy, starts a periodic AttackRoutine and advances a state machine whose PrepareAttackSequence
 * coroutine moves from PreparingAttack to Attacking to Cooldown. Every attack goes through
 * PerformAttack, which a shared isCooldown flag holds off for cooldownTime seconds after each one.
 */
using UnityEngine;
using System.Collections;

namespace ChordGame.Enemies
{
    public class EnemyMovement : MonoBehaviour 
    {
        [Header("移動設定")]
        [SerializeField] private float defaultMoveSpeed = 2f;

        [Header("追跡設定")]
        [SerializeField] private float minDistanceFromPlayer = 1.5f;

        [Header("攻撃設定")]
        [SerializeField] private float attackRange = 2f;
        [SerializeField] private float attackCooldown = 2f;
        [SerializeField] private GameObject attackEffectPrefab;

        [Header("予備動作設定")]
        [SerializeField] private float preAttackScaleReduction = 0.5f;
        [SerializeField] private float preAttackScaleDuration = 0.3f;
        [SerializeField] private float preAttackWaitTime = 0.5f;
        [SerializeField] private float attackPrepareDistance = 3f;

        [Header("攻撃ステート設定")]
        [SerializeField] private EnemyState currentState = EnemyState.Idle;

        [Header("ジャンプ設定")]
        [SerializeField] private float jumpForce = 5f;

        [Header("MIDI移動設定")]
        [SerializeField] private float rhythmMoveSpeed = 4f;  // 移動量を調整
        [SerializeField] private float rhythmMoveDuration = 0.2f;
        [SerializeField] private AnimationCurve rhythmMoveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        private Transform playerTransform;
        private Rigidbody2D rb;
        private Vector3 originalScale;
        /// <summary>
        /// Length of the PerformAttack lockout, separate from the serialized attackCooldown that
        /// paces AttackRoutine and the Cooldown state.
        /// </summary>
        private float cooldownTime = 2f;
        private float lastStateChangeTime;
        private float lastAttackTime;
        private MidiRhythmLoader midiRhythmLoader;
        private System.Collections.Generic.List<MidiRhythmLoader.Note> cachedNotes; // MIDIノートリストをキャッシュ
        private bool isCooldown;

        /// <summary>
        /// True while a short lunge toward rhythmMoveTarget is under way; it suppresses the steady
        /// approach and new lunges until it ends.
        /// </summary>
        private bool isRhythmMoving;
        private Vector2 rhythmMoveTarget;
        private float rhythmMoveStartTime;

        private void Start() 
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            // Disabling the component here keeps Update from running with no player transform.
            if (player == null)
            {
                Debug.LogError("[EnemyMovement] プレイヤーが見つかりません！ オブジェクト名: " + gameObject.name);
                enabled = false;
                return;
            }
            playerTransform = player.transform;
            rb = GetComponent<Rigidbody2D>();
            // Only an added Rigidbody2D gets zero gravity and continuous collision; one already on
            // the object keeps its own settings.
            if (rb == null)
            {
                rb = gameObject.AddComponent<Rigidbody2D>();
                rb.gravityScale = 0f;
                rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            }
            originalScale = transform.localScale;
            currentState = EnemyState.Idle;
            midiRhythmLoader = FindFirstObjectByType<MidiRhythmLoader>();
            cachedNotes = midiRhythmLoader.GetNotes(); // MIDIノートリストを初期化
        }

        private void Update() 
        {
            float distanceToPlayer = Vector2.Distance(transform.position, playerTransform.position);

            // 現在の音楽時間を取得
            float currentMusicTime = midiRhythmLoader.GetCurrentMusicTime();

            // キャッシュされたノートリストを使用
            foreach (var note in cachedNotes)
            {
                // The window spans 0.1 s either side, so one note matches on every frame for up to
                // 0.2 s of music time; PerformAttack is then held off by isCooldown, but Jump runs
                // on each matching frame.
                if (Mathf.Abs(note.StartTime - currentMusicTime) < 0.1f) // 誤差0.1秒以内
                {
                    PerformAttack();
                    Jump();
                    break; // 1回のフレームで複数の攻撃を防ぐ
                }
            }

            // 移動処理
            HandleMovement(distanceToPlayer);

            // 攻撃のタイミングを調整
            if (Time.time - lastAttackTime >= attackCooldown)
            {
                // Runs regardless of distance or state; lastAttackTime starts at 0, so the first
                // run comes once Time.time reaches attackCooldown.
                StartCoroutine(AttackRoutine());
                lastAttackTime = Time.time;
            }

            // ステートマシン
            switch (currentState) 
            {
                case EnemyState.Idle:
                    // May be called every frame while in range; PrepareAttackSequence switches to
                    // PreparingAttack before its first yield, so the next frame takes the
                    // PreparingAttack branch instead of starting another sequence.
                    if (distanceToPlayer <= attackPrepareDistance) 
                    {
                        TryStartAttackPreparation();
                    }
                    break;

                case EnemyState.Approaching:
                    if (distanceToPlayer <= attackPrepareDistance) 
                    {
                        TryStartAttackPreparation();
                    }
                    break;

                case EnemyState.PreparingAttack:
                    HandleEvasionOrPositioning(distanceToPlayer);
                    break;

                case EnemyState.Cooldown:
                    // Measured from when PrepareAttackSequence entered Cooldown, after the enemy
                    // has scaled back up.
                    if (Time.time - lastStateChangeTime >= attackCooldown)
                    {
                        currentState = EnemyState.Idle;
                    }
                    break;
            }
        }

        private void HandleMovement(float distanceToPlayer) 
        {
            // The enemy stands still while Attacking, which covers the scale-up after
            // PerformAttack.
            if (currentState == EnemyState.Attacking) 
            {
                return;
            }

            // MIDIノートに基づく移動
            float currentMusicTime = midiRhythmLoader.GetCurrentMusicTime();
            foreach (var note in cachedNotes)
            {
                if (Mathf.Abs(note.StartTime - currentMusicTime) < 0.1f)
                {
                    // A lunge already running is not restarted by a note that keeps matching over
                    // later frames.
                    if (!isRhythmMoving)
                    {
                        StartRhythmMove();
                    }
                    break;
                }
            }

            // 現在のリズム移動処理
            if (isRhythmMoving)
            {
                UpdateRhythmMove();
                return;
            }

            // プレイヤーへの移動
            Vector2 directionToPlayer = (playerTransform.position - transform.position).normalized;
            // Steady approach at defaultMoveSpeed units per second, 2 by default, taken only when
            // no lunge is running.
            rb.MovePosition(rb.position + directionToPlayer * defaultMoveSpeed * Time.deltaTime);
        }

        private void HandleEvasionOrPositioning(float distanceToPlayer) 
        {
            Vector2 directionToPlayer = (playerTransform.position - transform.position).normalized;
            // Closes in at half speed while preparing, 1 unit per second at the default speed.
            rb.MovePosition(rb.position + directionToPlayer * (defaultMoveSpeed * 0.5f) * Time.deltaTime);
        }

        private void TryStartAttackPreparation()
        {
            if (currentState == EnemyState.Idle || currentState == EnemyState.Approaching)
            {
                StartCoroutine(PrepareAttackSequence());
            }
        }

        private IEnumerator PrepareAttackSequence() 
        {
            if (currentState == EnemyState.Attacking || currentState == EnemyState.PreparingAttack) 
            {
                yield break;
            }

            currentState = EnemyState.PreparingAttack;
            lastStateChangeTime = Time.time;

            // Yielding on a nested coroutine waits for it to finish; with defaults the sequence
            // spends about 0.3 s shrinking, 0.5 s waiting and 0.3 s regrowing before Cooldown.
            yield return StartCoroutine(ScaleDownEnemy());
            yield return new WaitForSeconds(preAttackWaitTime);

            currentState = EnemyState.Attacking;
            PerformAttack();

            yield return StartCoroutine(ScaleUpEnemy());
            currentState = EnemyState.Cooldown;
            lastStateChangeTime = Time.time;
        }

        private IEnumerator AttackRoutine()
        {
            yield return StartCoroutine(ScaleDownEnemy());
            yield return new WaitForSeconds(0.5f); // 攻撃前の短い待機時間
            PerformAttack();
            yield return StartCoroutine(ScaleUpEnemy());
        }

        private IEnumerator ScaleDownEnemy() 
        {
            float elapsedTime = 0f;
            Vector3 targetScale = originalScale * preAttackScaleReduction;

            while (elapsedTime < preAttackScaleDuration) 
            {
                // The loop stops before t reaches 1, so the assignment after it lands exactly on
                // targetScale; a duration of 0 skips the loop and snaps at once.
                transform.localScale = Vector3.Lerp(originalScale, targetScale, elapsedTime / preAttackScaleDuration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            transform.localScale = targetScale;
        }

        private IEnumerator ScaleUpEnemy() 
        {
            float elapsedTime = 0f;

            while (elapsedTime < preAttackScaleDuration) 
            {
                // Lerping from the current scale rather than a fixed start moves a growing share
                // of the remaining gap each frame, and the line after the loop snaps to
                // originalScale.
                transform.localScale = Vector3.Lerp(transform.localScale, originalScale, elapsedTime / preAttackScaleDuration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            transform.localScale = originalScale;
        }

        public void PerformAttack()
        {
            // CooldownRoutine sets isCooldown before its first yield, so a second call in the same
            // frame is already refused.
            if (isCooldown)
            {
                Debug.Log("攻撃がクールダウン中です");
                return; // クールダウン中は攻撃しない
            }

            Debug.Log("PerformAttackが呼び出されました");

            // 攻撃処理を実行
            Debug.Log($"敵の攻撃: {gameObject.name} が攻撃しました！");

            if (attackEffectPrefab != null)
            {
                Debug.Log("攻撃エフェクトを生成します");
                GameObject attackEffect = Instantiate(attackEffectPrefab, transform.position, Quaternion.identity);
                // The collider is only looked up and logged here.
                PolygonCollider2D polygonCollider = attackEffect.GetComponent<PolygonCollider2D>();

                if (polygonCollider != null)
                {
                    Debug.Log("ポリゴンコライダーが設定されました。");
                }
                else
                {
                    Debug.LogWarning("ポリゴンコライダーが見つかりませんでした。");
                }
            }
            else
            {
                Debug.LogWarning("攻撃エフェクトプレハブが設定されていません。");
            }

            StartCoroutine(CooldownRoutine()); // クールダウン開始
        }

        private IEnumerator CooldownRoutine()
        {
            isCooldown = true; // クールダウン開始
            yield return new WaitForSeconds(cooldownTime); // クールダウン時間
            isCooldown = false; // クールダウン終了
        }

        private void Jump() 
        {
            if (rb != null) 
            {
                // Keeps the horizontal velocity and sets the vertical one to jumpForce.
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            }
        }

        private void StartRhythmMove() 
        {
            isRhythmMoving = true;
            rhythmMoveStartTime = Time.time;
            Vector2 directionToPlayer = (playerTransform.position - transform.position).normalized;
            // The target is fixed when the lunge starts: an enemy at (0,0) with the player at
            // (10,0) aims for (4,0) with the default rhythmMoveSpeed of 4, even if the player then
            // moves.
            rhythmMoveTarget = rb.position + directionToPlayer * rhythmMoveSpeed;
        }

        private void UpdateRhythmMove() 
        {
            float elapsedTime = Time.time - rhythmMoveStartTime;
            float lerpAmount = elapsedTime / rhythmMoveDuration;

            if (lerpAmount >= 1f) 
            {
                isRhythmMoving = false;
                return;
            }

            // アニメーションカーブに基づく補間
            float curveValue = rhythmMoveCurve.Evaluate(lerpAmount);
            // Each frame lerps from the current position, so the enemy closes in faster than the
            // curve alone suggests; when lerpAmount reaches 1 the move ends with no last step and
            // may stop short of the target.
            Vector2 newPosition = Vector2.Lerp(rb.position, rhythmMoveTarget, curveValue);
            rb.MovePosition(newPosition);
        }

        private void OnDrawGizmosSelected()
        {
            // 追跡範囲の可視化
            Gizmos.color = Color.yellow;
            // The 10-unit radius is a fixed value, not read from any field.
            Gizmos.DrawWireSphere(transform.position, 10f);

            // 最小距離の可視化
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, minDistanceFromPlayer);

            // 攻撃範囲の可視化
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, attackRange);
        }

        // スピードを変更するメソッド
        public void SetMoveSpeed(float speed)
        {
            // Affects the steady approach and the half-speed positioning, not the lunge distance.
            defaultMoveSpeed = speed;  // 設定した速度を適応
            Debug.Log($"敵の移動速度を変更: {defaultMoveSpeed}");
        }

        private enum EnemyState 
        {
            Idle,
            Approaching,
            PreparingAttack,
            Attacking,
            Cooldown
        }
    }
}
