/*
 * Sets and animates the z rotation of a 2D attack effect around a sideways base angle. Start
 * applies the base angle alone, while SetRotationAngle applies base plus an attack angle plus an
 * offset. When runtime rotation is on, Update adds to an angle each frame in one of three modes
 * and writes base plus that angle plus offset, which replaces whatever SetRotationAngle set.
 * SetRuntimeRotation switches the mode and resets that angle and direction.
 */
using UnityEngine;

public class AttackEffectRotation : MonoBehaviour 
{
    [SerializeField] private float baseInitialRotation = 90f;  // 横向きを基本角度とする（横方向への傾き）
    /// <summary>
    /// Added in SetRotationAngle and in the runtime path, but not in the rotation Start applies.
    /// </summary>
    [SerializeField] private float initialRotationOffset = 0f;

    public enum RotationType 
    {
        Continuous,     // 連続回転
        Oscillating,    // 振動回転
        Accelerating    // 加速回転
    }

    [SerializeField] private bool debugMode = false;
    [SerializeField] private bool enableRuntimeRotation = false;
    [SerializeField] private RotationType rotationType = RotationType.Continuous;
    [SerializeField] private float rotationSpeed = 100f;  // 回転速度（度/秒）
    // 横向き基準の回転設定
    private float currentRotationAngle = 0f;
    /// <summary>
    /// Either 1 or -1; multiplies the Oscillating step and flips when the angle passes ±45°.
    /// </summary>
    private float oscillationDirection = 1f;

    /// <summary>
    /// Start runs after any call made in the same frame as Instantiate, so this base rotation
    /// replaces an angle set that early.
    /// </summary>
    void Start() 
    {
        ApplyBaseRotation();
    }

    void Update() 
    {
        // 設定されたタイプに応じて回転を実行
        if (enableRuntimeRotation) 
        {
            UpdateRotation();
        }
    }

    // 基本角度での回転を適用
    private void ApplyBaseRotation() 
    {
        // 90度回転して横向きを基準に
        transform.rotation = Quaternion.Euler(
            0f,
            0f,
            baseInitialRotation
        );

        if (debugMode) 
        {
            Debug.Log($"[AttackEffectRotation] 基本回転角度: {baseInitialRotation}°");
        }
    }

    // 毎フレーム回転を更新
    private void UpdateRotation() 
    {
        // 現在の角度に基づいて回転を計算
        switch (rotationType) 
        {
            case RotationType.Continuous:
                currentRotationAngle += rotationSpeed * Time.deltaTime;
                break;
            case RotationType.Oscillating:
                currentRotationAngle += rotationSpeed * Time.deltaTime * oscillationDirection;
                // At speed 100 with 0.02 s frames the angle moves 2° a frame, reaches 46 and
                // reverses, and does the same past -45, so it swings within about ±45°.
                if (Mathf.Abs(currentRotationAngle) > 45f) 
                {
                    oscillationDirection *= -1f;
                }
                break;
            case RotationType.Accelerating:
                // This raises the serialized speed itself by 50°/s every second, so the spin keeps
                // growing until SetRuntimeRotation sets a new speed.
                rotationSpeed += Time.deltaTime * 50f;  // 徐々に加速
                currentRotationAngle += rotationSpeed * Time.deltaTime;
                break;
        }
        
        // 横向きを基準に回転角度を適用
        float finalRotation = baseInitialRotation + currentRotationAngle + initialRotationOffset;
        transform.rotation = Quaternion.Euler(
            0f,
            0f,
            finalRotation
        );

        if (debugMode) 
        {
            Debug.Log(
                $"[AttackEffectRotation] リアルタイム回転: " +
                $"回転タイプ = {rotationType}, " +
                $"現在の角度 = {currentRotationAngle}°, " +
                $"最終回転角度 = {finalRotation}°"
            );
        }
    }

    // 実行時回転設定メソッド
    public void SetRuntimeRotation(bool enable, RotationType type = RotationType.Continuous, float speed = 100f) 
    {
        enableRuntimeRotation = enable;
        rotationType = type;
        rotationSpeed = speed;
        // Zeroing here makes a new mode start from the base angle rather than from where the last
        // one stopped.
        currentRotationAngle = 0f;  // 角度をリセット
        oscillationDirection = 1f;  // 振動方向をリセット

        if (debugMode) 
        {
            Debug.Log(
                $"[AttackEffectRotation] リアルタイム回転設定: " +
                $"有効 = {enable}, " +
                $"タイプ = {type}, " +
                $"速度 = {speed}°/秒"
            );
        }
    }

    // 攻撃方向に合わせた回転を設定
    public void SetRotationAngle(float attackAngle) 
    {
        // 攻撃方向の回転増減を基本角度に適用
        float finalRotation = baseInitialRotation + attackAngle + initialRotationOffset;
        transform.rotation = Quaternion.Euler(
            0f,
            0f,
            finalRotation
        );

        if (debugMode) 
        {
            Debug.Log(
                $"[AttackEffectRotation] 角度設定: " +
                $"基本回転 = {baseInitialRotation}°, " +
                $"攻撃角度 = {attackAngle}°, " +
                $"追加オフセット = {initialRotationOffset}°, " +
                $"最終回転角度 = {finalRotation}°"
            );
        }
    }
}
