/*
 * Holds a map from upper-cased key strings to effect prefabs in a single object that survives
 * scene loads. SaveEquipmentSettings replaces the whole map from a list of mappings, and lookups
 * upper-case their key as well, so matching ignores case. Two lists shown in the Inspector mirror
 * the saved keys and prefabs.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipmentSettingsManager : MonoBehaviour 
{
    // シングルトンインスタンス
    public static EquipmentSettingsManager Instance { get; private set; }

    // 保存されたプレハブマッピング
    private Dictionary<string, GameObject> equipSlotPrefabs = new Dictionary<string, GameObject>();

    // デバッグ用のシリアライズフィールド
    [Header("デバッグ: 保存されたプレハブ")]
    [SerializeField] private List<GameObject> debugPrefabList = new List<GameObject>();
    [Header("デバッグ: 保存されたキーマッピング")]
    [SerializeField] private List<string> debugKeyList = new List<string>();

    private void Awake()
    {
        // The first instance becomes Instance and survives loads. A later instance destroys its
        // whole GameObject, so a duplicate in a newly loaded scene removes itself.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    // キーとエフェクトプレハブの対応
    [System.Serializable]
    public class KeyMapping 
    {
        public string key;
        public GameObject effectPrefab;
    }

    // 設定を保存
    public void SaveEquipmentSettings(List<KeyMapping> keyMappings)
    {
        // Clear existing mappings
        equipSlotPrefabs.Clear();

        // Rebuild debug lists
        debugPrefabList.Clear();
        debugKeyList.Clear();

        // Save new mappings
        foreach (var mapping in keyMappings)
        {
            if (mapping.effectPrefab != null)
            {
                // A null key throws here. Two keys that differ only in case land on one entry and
                // the later one wins, but both go into the debug lists, so those lists can hold
                // more entries than the map.
                string upperKey = mapping.key.ToUpper();
                equipSlotPrefabs[upperKey] = mapping.effectPrefab;
                
                // Update debug lists
                debugPrefabList.Add(mapping.effectPrefab);
                debugKeyList.Add(upperKey);

                Debug.Log($"✅ プレハブ保存 - キー: {upperKey}, プレハブ: {mapping.effectPrefab.name}");
            }
            else
            {
                Debug.LogWarning($"⚠️ キー {mapping.key} のプレハブがnullです");
            }
        }

        Debug.Log($"💾 保存完了 - 総プレハブ数: {equipSlotPrefabs.Count}");
    }

    // 指定したキーに対応するプレハブを取得
    public GameObject GetEquipSlotPrefabForKey(string key)
    {
        string upperKey = key.ToUpper();
        if (equipSlotPrefabs.TryGetValue(upperKey, out GameObject prefab))
        {
            return prefab;
        }
        
        Debug.LogWarning($"❌ キー {upperKey} のプレハブが見つかりません");
        return null;
    }

    // すべてのキーマッピングを取得
    public Dictionary<string, GameObject> GetAllEquipSlotPrefabs()
    {
        // Returns a copy, so callers that edit it leave the stored map unchanged.
        return new Dictionary<string, GameObject>(equipSlotPrefabs);
    }
}
