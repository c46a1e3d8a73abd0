/*
 * Each LateUpdate moves the camera toward the tagged Player plus an offset. The target is held
 * inside an x/y box, and z is fixed at the offset's z.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [Header("Camera Follow Settings")]
    public Transform playerTransform;   // プレイヤーのTransform
    public float smoothSpeed = 5f;      // カメラ追従のスムーズさ
    public Vector3 offset = new Vector3(0f, 0f, -10f); // カメラのオフセット

    [Header("Camera Boundary Settings")]
    public float minX = -100f, maxX = 100f;
    public float minY = -100f, maxY = 100f;

    void LateUpdate()
    {
        if (playerTransform == null)
        {
            // The tag search repeats every frame until a Player is found, and logs a warning each
            // time it fails.
            playerTransform = GameObject.FindGameObjectWithTag("Player")?.transform;
            if (playerTransform == null)
            {
                Debug.LogWarning("プレイヤーが見つかりません。タグ 'Player' を確認してください。");
                return;
            }
        }

        // カメラの目標位置を計算
        Vector3 desiredPosition = playerTransform.position + offset;
        desiredPosition.x = Mathf.Clamp(desiredPosition.x, minX, maxX);
        desiredPosition.y = Mathf.Clamp(desiredPosition.y, minY, maxY);
        // Z is taken straight from offset, not clamped. The lerp that follows covers smoothSpeed ×
        // deltaTime of the remaining gap each frame, for example 5 × 0.016 = 8%, and it snaps to
        // the target when that product reaches 1.
        desiredPosition.z = offset.z; // Z軸は一定に保つ

        // スムーズにカメラを移動
        Vector3 smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed * Time.deltaTime);
        
        // カメラの位置を更新
        transform.position = smoothedPosition;
    }

    // シーンビューで境界を可視化
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(
            new Vector3((minX + maxX) / 2, (minY + maxY) / 2, 0),
            new Vector3(maxX - minX, maxY - minY, 1)
        );
    }
}
