/*
 * Plays an attack clip through the object's AudioSource, and Awake adds an AudioSource if the
 * object has none. The clip and a 0–1 volume can be changed at runtime.
 */
using UnityEngine;

public class AttackEffectSound : MonoBehaviour 
{
    [SerializeField] private AudioClip attackSound;  // 攻撃音
    [SerializeField] private float soundVolume = 1f;  // 音量
    
    private AudioSource audioSource;
    
    void Awake() 
    {
        // AudioSourceコンポーネントを取得
        audioSource = GetComponent<AudioSource>();
        
        // AudioSourceがない場合は追加
        if (audioSource == null) 
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }
    
    // 攻撃音を再生するメソッド
    public void PlayAttackSound() 
    {
        // If no clip is set, this only logs a warning and nothing plays.
        if (attackSound != null && audioSource != null) 
        {
            // 音量設定
            audioSource.volume = soundVolume;
            
            // 効果音を再生
            audioSource.PlayOneShot(attackSound);
        }
        else 
        {
            Debug.LogWarning("[AttackEffectSound] Attack sound or AudioSource is not set!");
        }
    }
    
    // 音声クリップを後から設定するメソッド
    public void SetAttackSound(AudioClip clip) 
    {
        attackSound = clip;
    }
    
    // 音量を動的に調整するメソッド
    public void SetSoundVolume(float volume) 
    {
        // The clamped value reaches the AudioSource only on the next PlayAttackSound, which copies
        // it to the source's volume before the one-shot.
        soundVolume = Mathf.Clamp01(volume);
    }
}
