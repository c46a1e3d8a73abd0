using UnityEngine;
using ChordGame.Player;

/// <summary>
/// プレイヤーのキー別攻撃エフェクト、右クリック状態、受けたダメージの受け渡しを管理
/// </summary>
public class PlayerController : MonoBehaviour
{
    [Header("攻撃エフェクト")]
    public GameObject upwardAttackEffectPrefab;
    public GameObject downwardAttackEffectPrefab;
    public GameObject leftAttackEffectPrefab;
    public GameObject rightAttackEffectPrefab;
    public GameObject mouseDirectedAttackEffectPrefab;

    // 右クリック中かどうか（毎フレーム更新）
    public bool isRightClicking;

    private void Start()
    {
        // メニューで保存された装備を反映
        if (EquipmentSettingsManager.Instance != null)
        {
            foreach (var pair in EquipmentSettingsManager.Instance.GetAllEquipSlotPrefabs())
            {
                UpdateKeyPrefab(pair.Key, pair.Value);
            }
        }
    }

    private void Update()
    {
        isRightClicking = Input.GetMouseButton(1);
    }

    // キーに対応する攻撃エフェクトを設定（W:上, S:下, A:左, D:右）
    public void UpdateKeyPrefab(string key, GameObject prefab)
    {
        switch (key)
        {
            case "W":
                upwardAttackEffectPrefab = prefab;
                break;
            case "S":
                downwardAttackEffectPrefab = prefab;
                break;
            case "A":
                leftAttackEffectPrefab = prefab;
                break;
            case "D":
                rightAttackEffectPrefab = prefab;
                break;
        }
    }

    // ダメージをシーンのPlayerHealthに渡す
    public void TakeDamage(float damage)
    {
        PlayerHealth playerHealth = FindFirstObjectByType<PlayerHealth>();
        if (playerHealth != null)
        {
            playerHealth.TakeDamage(damage);
        }
    }
}
