/*
 * Flashes a 2D point light when a note plays, then fades it out over a set time. Start finds the
 * Light2D, makes it a point light and zeroes its intensity. OnNotePlay only stores a timer, a
 * starting intensity and a target color. Update does the visible work each frame: it decays the
 * intensity, blends the color toward the target, and copies the radius and falloff fields onto the
 * light so inspector edits show live.
 */
using System;
using UnityEngine;

using UnityEngine.Rendering.Universal;

public class MidiNoteLight : MonoBehaviour
{
    [Header("2Dライト設定")]
    [Tooltip("MIDIノートに反応する2Dライト")]
    public Light2D noteReactiveLight;

    [Tooltip("ライトの最大強度")]
    [Range(0f, 10f)]
    public float maxLightIntensity = 2f;

    [Tooltip("ライトの色変化の速度")]
    [Range(0f, 10f)]
    public float colorChangeSpeed = 3f;

    [Tooltip("ライトの持続時間")]
    public float lightDuration = 0.2f;

    [Header("色の設定")]
    [Tooltip("ノートの音階に基づいて色を変更するかどうか")]
    public bool useNoteBasedColors = true;

    [Tooltip("デフォルトの光の色")]
    public Color defaultLightColor = Color.white;

    [Header("光の範囲設定")]
    [Tooltip("ライトの内側半径")]
    [Range(0f, 10f)]
    public float innerRadius = 1f;

    [Tooltip("ライトの外側半径")]
    [Range(0f, 20f)]
    public float outerRadius = 5f;

    [Tooltip("光の減衰強度")]
    [Range(0f, 1f)]
    public float falloffIntensity = 0.5f;

    /// <summary>
    /// Seconds left in the current fade; Update animates the light only while this is above zero.
    /// </summary>
    private float lightTimer = 0f;
    private Color targetColor;
    /// <summary>
    /// Carries the intensity between frames: each note sets it to maxLightIntensity and Update
    /// decays it.
    /// </summary>
    private float currentIntensity = 0f;

    void Start()
    {
        // 2Dライトコンポーネントの取得
        if (noteReactiveLight == null)
        {
            noteReactiveLight = GetComponent<Light2D>();
        }

        // ライトコンポーネントが存在しない場合はエラー
        if (noteReactiveLight == null)
        {
            Debug.LogError("MidiNoteLight: No Light2D component found!");
            // Disabling the component stops Update, so later frames never touch the missing light.
            enabled = false;
            return;
        }

        // 初期設定
        noteReactiveLight.intensity = 0f;
        targetColor = defaultLightColor;

        // 2Dライトの初期設定
        noteReactiveLight.lightType = Light2D.LightType.Point;
        noteReactiveLight.falloffIntensity = falloffIntensity;
        noteReactiveLight.pointLightInnerRadius = innerRadius;
        noteReactiveLight.pointLightOuterRadius = outerRadius;
    }

    void Update()
    {
        // タイマーが実行中の場合、ライトを徐々に薄くする
        if (lightTimer > 0)
        {
            // Lerp toward zero with factor deltaTime/lightTimer decays the light linearly, reaching
            // 0 in the frame where lightTimer runs out (Lerp clamps the factor to 1).
            currentIntensity = Mathf.Lerp(currentIntensity, 0f, Time.deltaTime * (1f / lightTimer));
            noteReactiveLight.intensity = currentIntensity;

            // 色の補間
            noteReactiveLight.color = Color.Lerp(noteReactiveLight.color, targetColor, Time.deltaTime * colorChangeSpeed);

            lightTimer -= Time.deltaTime;
        }

        // 光の範囲をリアルタイムで更新
        noteReactiveLight.pointLightInnerRadius = innerRadius;
        noteReactiveLight.pointLightOuterRadius = outerRadius;
        noteReactiveLight.falloffIntensity = falloffIntensity;
    }

    // MIDIノート再生時に呼び出されるメソッド
    public void OnNotePlay(int noteNumber = -1)
    {
        // ライトの強度をリセット
        lightTimer = lightDuration;
        // A new note restarts the fade from full even if the last one has not finished; the light
        // picks up the value on the next Update.
        currentIntensity = maxLightIntensity;

        // 色の設定（音階に基づく）
        if (useNoteBasedColors && noteNumber != -1)
        {
            targetColor = GetColorFromNote(noteNumber);
        }
        else
        {
            targetColor = defaultLightColor;
        }
    }

    // 音階に基づいて色を選択するメソッド
    private Color GetColorFromNote(int noteNumber)
    {
        // 音階を0-1の範囲に正規化し、HSV色空間に変換
        float hue = Mathf.Repeat(noteNumber / 127f, 1f);
        return Color.HSVToRGB(hue, 1f, 1f);
    }
}
