/*
 * Destroys its object after a lifetime chosen by the rhythm timing set in the Inspector. With the
 * defaults this runs from 1 s for Perfect down to 0.5 s for Miss.
 */
using UnityEngine;

public class EffectAutoDestroy : MonoBehaviour
{
    [Header("エフェクト設定")]
    [SerializeField] private float perfectHitEffectLifetime = 1.0f;
    [SerializeField] private float goodHitEffectLifetime = 0.75f;
    [SerializeField] private float missHitEffectLifetime = 0.5f;
    [SerializeField] private float defaultLifetime = 0.5f;

    [Header("タイミング設定")]
    [SerializeField] private RhythmManager.RhythmTiming effectTiming;

    void Start()
    {
        // The timing is read only once here, so changing it later does not change the timer.
        float lifetime = GetLifetimeForTiming(effectTiming);
        StartCoroutine(DestroyEffectAfterDelay(lifetime));
        
        Debug.Log($"[EffectAutoDestroy] Effect spawned with timing {effectTiming}, will be destroyed in {lifetime} seconds");
    }

    private float GetLifetimeForTiming(RhythmManager.RhythmTiming timing)
    {
        switch (timing)
        {
            case RhythmManager.RhythmTiming.Perfect:
                return perfectHitEffectLifetime;
            case RhythmManager.RhythmTiming.Good:
                return goodHitEffectLifetime;
            case RhythmManager.RhythmTiming.Miss:
                return missHitEffectLifetime;
            // Any timing other than Perfect, Good or Miss gets defaultLifetime.
            default:
                return defaultLifetime;
        }
    }

    private System.Collections.IEnumerator DestroyEffectAfterDelay(float delay)
    {
        // This waits in scaled time, so lowering Time.timeScale delays the Destroy.
        yield return new WaitForSeconds(delay);
        
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}
