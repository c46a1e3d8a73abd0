/*
 * Runs a main menu: Start hooks the start and quit buttons to loading a scene by name or quitting,
 * gives each button a hover sound and fades the whole panel in. All sounds go through one
 * AudioSource on this object, created when absent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class MenuController : MonoBehaviour
{
    [Header("メニューアニメーション設定")]
    [SerializeField] private float buttonFadeTime = 0.5f;
    
    [Header("ボタン参照")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button quitButton;
    
    [Header("オーディオ設定")]
    [SerializeField] private AudioClip buttonHoverSound;
    [SerializeField] private AudioClip buttonClickSound;
    
    private AudioSource audioSource;

    private void Start()
    {
        // AudioSourceコンポーネントを取得または追加
        if (!TryGetComponent(out audioSource)) audioSource = gameObject.AddComponent<AudioSource>();
        
        // ボタンの初期化
        if (startButton != null)
        {
            startButton.onClick.AddListener(StartGame);
            AddButtonSoundEffects(startButton);
        }

        if (quitButton != null)
        {
            quitButton.onClick.AddListener(QuitGame);
            AddButtonSoundEffects(quitButton);
        }

        // アニメーション開始
        if (!TryGetComponent(out CanvasGroup canvasGroup)) canvasGroup = gameObject.AddComponent<CanvasGroup>();
        // A CanvasGroup is added when missing, so the fade works on any object.
        StartCoroutine(FadeInCanvasGroup(canvasGroup));
    }

    /// <summary>
    /// Raises alpha linearly from 0 to 1 over buttonFadeTime seconds, one step per frame; the final
    /// assignment lands exactly on 1. With buttonFadeTime zero or less the loop is skipped and the
    /// panel appears at once.
    /// </summary>
    private System.Collections.IEnumerator FadeInCanvasGroup(CanvasGroup canvasGroup)
    {
        canvasGroup.alpha = 0;
        float elapsedTime = 0;
        
        while (elapsedTime < buttonFadeTime)
        {
            canvasGroup.alpha = Mathf.Lerp(0, 1, elapsedTime / buttonFadeTime);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        canvasGroup.alpha = 1;
    }

    private void StartGame()
    {
        PlaySound(buttonClickSound);
        // The scene is loaded by name and must be in the build's scene list.
        SceneManager.LoadScene("SoundEquipmentMenu");
    }

    private void QuitGame()
    {
        PlaySound(buttonClickSound);
        // Has no effect when running in the editor.
        Application.Quit();
    }

    /// <summary>
    /// Reuses an existing EventTrigger but appends a new PointerEnter entry each call, so calling
    /// it twice for one button plays the hover sound twice.
    /// </summary>
    private void AddButtonSoundEffects(Button button)
    {
        // EventTriggerコンポーネントを使用してホバー音を追加
        var eventTrigger = button.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = button.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        }

        var entry = new UnityEngine.EventSystems.EventTrigger.Entry();
        entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { PlaySound(buttonHoverSound); });
        eventTrigger.triggers.Add(entry);
    }

    private void PlaySound(AudioClip clip)
    {
        // A missing clip or source is skipped without a sound.
        if (clip != null && audioSource != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
