using UnityEngine;

// 攻撃エフェクトの動的ライフサイクル管理
public class AttackEffectController : MonoBehaviour
{
    [SerializeField] private float defaultFadeDuration = 0.5f;
    
    [Header("エフェクト強度設定")]
    [SerializeField] private float minScale = 0.5f;
    [SerializeField] private float maxScale = 1.5f;
    [SerializeField] private Color baseColor = Color.white;
    
    // パーティクルシステムコンポーネント参照
    [Header("エフェクト設定")]
    [SerializeField] private ParticleSystem particleSystem;
    [SerializeField] private SpriteRenderer spriteRenderer;

    private float fadeDuration;

    [Header("攻撃エフェクト設定")]
    [SerializeField] public float speed = 10f;
    private float effectIntensity = 1.0f;

    // Awake runs at Instantiate, so a setter called right after spawning is not undone here.
    void Awake()
    {
        // デフォルト値を設定
        fadeDuration = defaultFadeDuration;
        
        // コンポーネント参照の自動取得
        if (particleSystem == null)
        {
            particleSystem = GetComponent<ParticleSystem>();
        }
        
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        // エフェクト初期化
        InitializeEffect();
    }

    private void InitializeEffect()
    {
        // パーティクルシステムのメインモジュール調整
        if (particleSystem != null)
        {
            var main = particleSystem.main;
            // Particle lifetime matches the destroy delay, so particles emitted at start live no
            // longer than the object itself.
            main.startLifetime = fadeDuration;
        }

        // スプライトレンダラーの基本色設定
        if (spriteRenderer != null)
        {
            spriteRenderer.color = baseColor;
        }

        // エフェクトの寿命設定（Destroyタイマー）: 前のタイマーは止める
        StopAllCoroutines();
        StartCoroutine(DestroyAfterFade());
    }

    private System.Collections.IEnumerator DestroyAfterFade()
    {
        yield return new WaitForSeconds(fadeDuration);
        Destroy(gameObject);
    }

    // 公開メソッド：エフェクトのフェード時間を外部から変更可能
    public void SetFadeDuration(float duration)
    {
        fadeDuration = duration;
        // The earlier Destroy timer is stopped, so the effect lives for the new duration from now.
        InitializeEffect(); // エフェクトを再初期化
    }

    /// <summary>
    /// Intensity is clamped to 0.5–1.5 and mapped to Lerp's t of 0–1, so 0.5 gives minScale and 1.5
    /// gives maxScale.
    /// </summary>
    public void SetEffectIntensity(float intensity)
    {
        float previousIntensity = effectIntensity;
        // 強度を0.5から1.5の範囲にクランプ
        effectIntensity = Mathf.Clamp(intensity, 0.5f, 1.5f);
        
        // スケールを強度に応じて調整
        float scale = Mathf.Lerp(minScale, maxScale, effectIntensity - 0.5f);
        transform.localScale = Vector3.one * scale;
        
        // 色の明るさを調整
        if (spriteRenderer != null)
        {
            // Alpha is left unscaled; intensity 1.5 on white gives RGB 1.5, above the usual 0–1
            // range.
            Color adjustedColor = baseColor;
            adjustedColor.r *= effectIntensity;
            adjustedColor.g *= effectIntensity;
            adjustedColor.b *= effectIntensity;
            spriteRenderer.color = adjustedColor;
        }

        // パーティクルシステムの強度調整
        if (particleSystem != null)
        {
            // The current size and colour carry the previous intensity, which is divided out, so
            // repeated calls do not compound: two calls at 1.5 give 1.5x.
            var main = particleSystem.main;
            
            // サイズ変更
            main.startSize = main.startSize.constant / previousIntensity * effectIntensity;
            
            // 色の強度調整
            main.startColor = new Color(
                main.startColor.color.r / previousIntensity * effectIntensity, 
                main.startColor.color.g / previousIntensity * effectIntensity, 
                main.startColor.color.b / previousIntensity * effectIntensity, 
                main.startColor.color.a
            );
        }
    }

    // カスタム色設定メソッド
    public void SetEffectColor(Color newColor)
    {
        baseColor = newColor;
        
        // スプライトレンダラーの色を更新
        if (spriteRenderer != null)
        {
            // Multiplying a Color by a float also scales alpha, so alpha is put back, as in
            // SetEffectIntensity.
            Color adjustedColor = newColor * effectIntensity;
            adjustedColor.a = newColor.a;
            spriteRenderer.color = adjustedColor;
        }
        
        // パーティクルシステムの色も更新
        if (particleSystem != null)
        {
            var main = particleSystem.main;
            main.startColor = new Color(
                newColor.r * effectIntensity, 
                newColor.g * effectIntensity, 
                newColor.b * effectIntensity, 
                main.startColor.color.a
            );
        }
    }

    public void LaunchAttackEffect(GameObject attackEffectPrefab, Vector3 direction)
    {
        // Instantiate the attack effect
        GameObject attack = Instantiate(attackEffectPrefab, transform.position, Quaternion.identity);
        // Only a 3D Rigidbody is looked up; a prefab with none is spawned but not moved.
        Rigidbody rb = attack.GetComponent<Rigidbody>();
        
        if (rb != null)
        {
            // Apply force in the specified direction
            rb.AddForce(direction.normalized * speed, ForceMode.Impulse);
        }
    }
}
