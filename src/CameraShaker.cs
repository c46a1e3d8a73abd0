/*
 * Keeps the camera following the player's movement and, for a set time after ShakeCamera, adds
 * random jitter. Following keeps whatever camera-to-player gap existed at Start, because each
 * GetPlayerCameraPosition call moves the camera by the player's movement since the last call.
 * Update either just follows or, while the shake timer runs, removes last frame's jitter, follows
 * and adds new jitter.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    [Header("プレイヤー参照")]
    [Tooltip("カメラを追従させるプレイヤーのTransform")]
    public Transform playerTransform;

    [Header("カメラシェイク設定")]
    [Tooltip("音符に合わせてカメラを揺らすかどうか")]
    public bool enableCameraShake = true;
    [Tooltip("カメラシェイクの強度")]
    [Range(0f, 1f)]
    public float cameraShakeIntensity = 0.3f;
    [Tooltip("カメラシェイクの持続時間")]
    public float cameraShakeDuration = 0.2f;

    // 内部変数
    private Camera attachedCamera;
    private float cameraShakeTimer = 0f;
    private Vector3 shakeOffset = Vector3.zero;
    private Vector3 lastPlayerPosition;

    void Start()
    {
        // カメラコンポーネントの確認
        attachedCamera = GetComponent<Camera>();
        if (attachedCamera == null)
        {
            Debug.LogError("CameraShaker: No camera component found!");
            // This only stops Update from running; the rest of Start still runs.
            enabled = false;
        }

        // プレイヤーのTransformが設定されていない場合、自動検索
        if (playerTransform == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                playerTransform = player.transform;
            }
            else
            {
                Debug.LogWarning("CameraShaker: No player found. Please assign playerTransform manually.");
            }
        }

        // 開始時のプレイヤー位置を記録
        if (playerTransform != null)
        {
            lastPlayerPosition = playerTransform.position;
        }
    }

    void Update()
    {
        // While the timer runs, the last frame's offset is taken off and a fresh random one, up to
        // the intensity in any direction, is put on the follow position.
        if (cameraShakeTimer > 0)
        {
            // 前回のシェイクオフセットを戻す
            transform.position -= shakeOffset;

            // 新たなシェイクオフセットを計算
            shakeOffset = Random.insideUnitSphere * cameraShakeIntensity;
            
            // 追従位置からシェイクオフセットを適用
            transform.position = GetPlayerCameraPosition() + shakeOffset;
            
            // The shake lasts about duration divided by frame time: 0.2 s at 60 fps is about 12
            // frames.
            cameraShakeTimer -= Time.deltaTime;
            
            // シェイクが終了したら元の位置に戻す
            if (cameraShakeTimer <= 0)
            {
                // The position still carries the jitter and the player position was just synced,
                // so the follow position equals the shaken one. Subtracting the jitter leaves the
                // camera unshaken.
                transform.position = GetPlayerCameraPosition() - shakeOffset;
                shakeOffset = Vector3.zero;
            }
        }
        else if (playerTransform != null)
        {
            // シェイクがない場合は常にプレイヤーの位置を維持
            transform.position = GetPlayerCameraPosition();
        }
    }

    // カメラのプレイヤー追従位置を取得
    private Vector3 GetPlayerCameraPosition()
    {
        if (playerTransform == null)
        {
            // プレイヤーが見つからない場合は現在のカメラ位置を維持
            return transform.position;
        }

        // プレイヤーの現在位置に追従 (前回のプレイヤー位置からのオフセットを保持)
        Vector3 cameraOffset = transform.position - lastPlayerPosition;
        // Because this updates here, a second call in the same frame sees no player movement and
        // returns the current position.
        lastPlayerPosition = playerTransform.position;
        return playerTransform.position + cameraOffset;
    }

    // カメラのシェイク発生メソッド
    public void ShakeCamera()
    {
        if (enableCameraShake && attachedCamera != null)
        {
            // Calling again restarts the timer at full duration rather than adding to the time
            // left.
            cameraShakeTimer = cameraShakeDuration;
        }
    }

    // 外部から音符の再生に合わせてシェイクを発生させるメソッド
    public void OnNotePlay()
    {
        ShakeCamera();
    }
}
