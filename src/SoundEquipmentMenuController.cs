/*
 * Runs a pre-game menu in which a player prefab and one equipment prefab for each of the W, A, S
 * and D keys must be chosen before the game scene is loaded. Start resolves the PlayerController,
 * finds UI objects under the parent by name, wires the buttons, and then sets the start button
 * from AreAllRequiredSelectionsMade, which reads selectedPlayerPrefab and equipmentSlots. Choices
 * arrive by several paths. EquipPrefab, SetAttackEffectPrefab (and UpdateSoundSetting through it)
 * and the two SetWasdEquipment methods write equipmentSlots for the four keys, while the
 * attack-effect grid writes only PlayerController fields. One prefab selection panel is shared by
 * every picker, and each picker clears and refills its grid. On a start click the requirements are
 * checked again, the slot mappings are saved to EquipmentSettingsManager and the scene is loaded;
 * the controller survives scene loads and is reached through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;

public class SoundEquipmentMenuController : MonoBehaviour
{
    /// <summary>
    /// Pairs a key letter with the prefab equipped on it. A null currentPrefab means the key is
    /// still empty, which blocks the start checks. Lookups elsewhere match keyName
    /// case-insensitively through ToUpper.
    /// </summary>
    [Serializable]
    public class EquipmentSlot
    {
        public string keyName;
        public GameObject currentPrefab;
    }

    // 装備選択データ
    public static class SelectedEquipmentData
    {
        // WASD装備を保存
        public static GameObject[] WasdEquipments { get; private set; } = new GameObject[4];

        /// <summary>
        /// WASD装備を設定する
        /// </summary>
        /// <param name="index">0:W, 1:A, 2:S, 3:D</param>
        /// <param name="prefab">設定するプレハブ</param>
        public static void SetWasdEquipment(int index, GameObject prefab)
        {
            // Only indices 0 to 3 are accepted. The log reads prefab.name, so prefab must be
            // non-null here. After the static array is written, the same prefab goes to the
            // matching equipmentSlots entry through Instance, so a controller must exist in the
            // scene for that second write.
            if (index >= 0 && index < 4)
            {
                WasdEquipments[index] = prefab;
                Debug.Log($"装備プレハブを設定: {GetWasdKeyName(index)} - {prefab.name}");
                
                // レガシーシステムにも反映
                SoundEquipmentMenuController.Instance.UpdateEquipmentSlotCurrentPrefab(GetWasdKeyName(index), prefab);
            }
            else
            {
                Debug.LogError($"無効なインデックス: {index}");
            }
        }

        /// <summary>
        /// WASD装備のキー名を取得
        /// </summary>
        /// <param name="index">0:W, 1:A, 2:S, 3:D</param>
        /// <returns>キー名</returns>
        public static string GetWasdKeyName(int index)
        {
            // Follows the W, A, S, D order used by WasdEquipments. attackEffectPrefabs uses a
            // different order, with index 1 for S and 2 for A. Any other index yields "Unknown",
            // which matches no equipment slot.
            switch (index)
            {
                case 0: return "W";
                case 1: return "A";
                case 2: return "S";
                case 3: return "D";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// WASD装備をクリア
        /// </summary>
        public static void ClearWasdEquipments()
        {
            // Replaces the array rather than clearing it, so a reference taken earlier from
            // WasdEquipments keeps its old contents. equipmentSlots is left untouched.
            WasdEquipments = new GameObject[4];
        }
    }

    // UIコンポーネント
    [SerializeField] private Button startGameButton;
    /// <summary>
    /// Written only by OnPlayerPrefabSelected. The start checks require it, not just a non-empty
    /// playerPrefabs.
    /// </summary>
    private GameObject selectedPlayerPrefab;
    /// <summary>
    /// Starts empty rather than null, so SetupPlayerPrefabButtons can loop when nothing was set.
    /// AutoDetectUIComponents sets it to null when PlayerSection is absent.
    /// </summary>
    private Button[] playerPrefabButtons = new Button[0];
    /// <summary>
    /// Button i in playerPrefabButtons selects entry i here, so both arrays must list the same
    /// players in the same order. It must be set through SetPlayerPrefabs before a player button is
    /// clicked.
    /// </summary>
    private GameObject[] playerPrefabs;  // 全プレイヤープレハブ

    public Button GetStartGameButton()
    {
        return startGameButton;
    }

    /// <summary>
    /// Besides storing the button, this re-registers the start listener and forces the button
    /// interactable, whatever the current selections are. EnableStartButton is what ties
    /// interactability back to the selections.
    /// </summary>
    public void SetStartGameButton(Button button)
    {
        startGameButton = button;
        SetupStartGameButton();
    }

    public void SetPlayerPrefabButtons(Button[] buttons)
    {
        playerPrefabButtons = buttons;
    }

    public Button[] GetPlayerPrefabButtons()
    {
        return playerPrefabButtons;
    }

    public void SetPlayerPrefabs(GameObject[] prefabs)
    {
        playerPrefabs = prefabs;
    }

    public GameObject[] GetPlayerPrefabs()
    {
        return playerPrefabs;
    }
    /// <summary>
    /// Filled at Start by AutoDetectUIComponents when the parent has a WASDSection.
    /// SetupWasdButtons maps position i to W, A, S and D in turn.
    /// </summary>
    public Button[] wasdButtons;
    private Image[] wasdPreviews;
    /// <summary>
    /// Source for DisplayPrefabSelectionPanel and for the PrefabButton_ labels; entry n names the
    /// button whose suffix is n.
    /// </summary>
    private GameObject[] wasdSoundPrefabs;
    private Button selectUpwardAttackEffectButton;
    /// <summary>
    /// One panel serves every picker here: the WASD equipment grid, the attack effect grid and the
    /// sound prefab grid each clear and refill prefabGridLayout inside it.
    /// </summary>
    public GameObject prefabSelectionPanel;
    public Button[] GetWasdButtons()
    {
        return wasdButtons;
    }

    public void SetWasdPreviews(Image[] images)
    {
        wasdPreviews = images;
    }

    public Image[] GetWasdPreviews()
    {
        return wasdPreviews;
    }

    public void SetWasdSoundPrefabs(GameObject[] prefabs)
    {
        wasdSoundPrefabs = prefabs;
    }

    public GameObject[] GetWasdSoundPrefabs()
    {
        return wasdSoundPrefabs;
    }

    public void SetSelectUpwardAttackEffectButton(Button button)
    {
        selectUpwardAttackEffectButton = button;
    }

    public Button GetSelectUpwardAttackEffectButton()
    {
        return selectUpwardAttackEffectButton;
    }

    public GameObject GetPrefabSelectionPanel()
    {
        return prefabSelectionPanel;
    }




    private TextMeshProUGUI[] keyPrefabTexts;

    public void SetKeyPrefabTexts(TextMeshProUGUI[] texts)
    {
        keyPrefabTexts = texts;
    }

    public TextMeshProUGUI[] GetKeyPrefabTexts()
    {
        return keyPrefabTexts;
    }

    /// <summary>
    /// Candidates shown by ShowAvailableEquipments. EquipPrefab refuses any prefab not in this
    /// list.
    /// </summary>
    [SerializeField] private List<GameObject> availablePrefabs = new List<GameObject>();
    private GameObject[] upwardAttackEffectPrefabs;

    public void SetUpwardAttackEffectPrefabs(GameObject[] prefabs)
    {
        upwardAttackEffectPrefabs = prefabs;
    }

    public GameObject[] GetUpwardAttackEffectPrefabs()
    {
        return upwardAttackEffectPrefabs;
    }
    public GridLayoutGroup prefabGridLayout;
    public TextMeshProUGUI currentKeyText;
    public Image currentPrefabPreview;
    /// <summary>
    /// AutoDetectUIComponents overwrites this from ErrorNotificationPanel under the parent whenever
    /// the controller has a parent. An Inspector value therefore only survives on a root object.
    /// </summary>
    [SerializeField] private GameObject errorNotificationPanel;
    [SerializeField] private TextMeshProUGUI errorNotificationText;
    public GridLayoutGroup GetPrefabGridLayout()
    {
        return prefabGridLayout;
    }

    public TextMeshProUGUI GetCurrentKeyText()
    {
        return currentKeyText;
    }

    public Image GetCurrentPrefabPreview()
    {
        return currentPrefabPreview;
    }

    /// <summary>
    /// The playerController field receives the chosen attack effect prefabs. FindMissingReferences
    /// fills it only when it is empty, but AutoDetectUIComponents later replaces it with the first
    /// PlayerController in the scene, or null if there is none.
    /// </summary>
    [Header("PlayerController")]
    [SerializeField] private PlayerController playerController;
    /// <summary>
    /// Four slots in W, A, S, D order by default. Because the list is public and serialized, an
    /// Inspector list replaces this one. AreAllRequiredSelectionsMade needs every entry filled, so
    /// an added slot adds a requirement.
    /// </summary>
    public List<EquipmentSlot> equipmentSlots = new List<EquipmentSlot>
    {
        new EquipmentSlot { keyName = "W" },
        new EquipmentSlot { keyName = "A" },
        new EquipmentSlot { keyName = "S" },
        new EquipmentSlot { keyName = "D" }
    };
    public int[] selectedSoundIndices;
    /// <summary>
    /// Stays -1 until DisplayPrefabSelectionPanel records a slot index. OnPrefabButtonClicked acts
    /// only while the value is in range of equipmentSlots.
    /// </summary>
    private int currentKeyIndex = -1;

    public PlayerController GetPlayerController()
    {
        return playerController;
    }

    public int[] GetSelectedSoundIndices()
    {
        return selectedSoundIndices;
    }
    private GameObject[] effectPrefabs;
    private int[] selectedEffectIndices;

    public void SetEffectPrefabs(GameObject[] prefabs)
    {
        effectPrefabs = prefabs;
    }

    public GameObject[] GetEffectPrefabs()
    {
        return effectPrefabs;
    }

    public void SetSelectedEffectIndices(int[] indices)
    {
        selectedEffectIndices = indices;
    }

    public int[] GetSelectedEffectIndices()
    {
        return selectedEffectIndices;
    }
    /// <summary>
    /// Indexed 0 up (W), 1 down (S), 2 left (A), 3 right (D) and 4 mouse. InitializeSoundSettings
    /// replaces it with five nulls at Start.
    /// </summary>
    private GameObject[] attackEffectPrefabs = new GameObject[5]; // 上下左右とマウス方向の攻撃エフェクト

    /// <summary>
    /// Stores prefab at the direction's index and, for the four key directions, in the matching
    /// slot, then pushes the array to PlayerController. Matching ignores case, so "Left" stores at
    /// index 2 and slot A. "mouse" fills index 4 but no slot, so it never affects the start checks.
    /// attackDirection must be non-null for ToLower. An unknown direction returns after the
    /// warning, before NoteData is added or anything reaches PlayerController. A null prefab clears
    /// both the slot and the array entry.
    /// </summary>
    public void SetAttackEffectPrefab(string attackDirection, GameObject prefab)
    {
        Debug.Log($"SetAttackEffectPrefab called - Direction: {attackDirection}, Prefab: {prefab?.name ?? "null"}");
        switch (attackDirection.ToLower())
        {
            case "upward":
                attackEffectPrefabs[0] = prefab;
                UpdateEquipmentSlotCurrentPrefab("W", prefab);
                break;
            case "downward":
                attackEffectPrefabs[1] = prefab;
                UpdateEquipmentSlotCurrentPrefab("S", prefab);
                break;
            case "left":
                attackEffectPrefabs[2] = prefab;
                UpdateEquipmentSlotCurrentPrefab("A", prefab);
                break;
            case "right":
                attackEffectPrefabs[3] = prefab;
                UpdateEquipmentSlotCurrentPrefab("D", prefab);
                break;
            case "mouse":
                attackEffectPrefabs[4] = prefab;
                break;
            default:
                Debug.LogWarning($"Invalid attack direction: {attackDirection}");
                return;
        }
        Debug.Log($"PlayerController reference: {playerController != null}");
        
        // NoteDataコンポーネントを確保
        if (prefab != null && prefab.GetComponent<NoteData>() == null)
        {
            // The component is added before UpdatePlayerControllerAttackEffects runs, so the
            // prefab already carries NoteData when PlayerController receives it.
            prefab.AddComponent<NoteData>();
            Debug.Log($"[SoundEquipmentMenuController] Added NoteData to prefab: {prefab.name}");
        }
        
        // Without a controller the prefab is still kept in attackEffectPrefabs and in the slot;
        // only the controller update is skipped.
        if (playerController != null)
        {
            UpdatePlayerControllerAttackEffects();
        }
        else
        {
            Debug.LogError("PlayerController is null. Cannot update attack effects.");
        }
    }

    /// <summary>
    /// Copies only non-null array entries, so a direction never chosen keeps whatever
    /// PlayerController already had rather than being cleared. Example: after only
    /// SetAttackEffectPrefab("left", p), leftAttackEffectPrefab becomes p and the other four fields
    /// stay as they were. ValidatePlayerControllerAttackEffects then warns for each field that is
    /// still null.
    /// </summary>
    private void UpdatePlayerControllerAttackEffects()
    {
        Debug.Log("UpdatePlayerControllerAttackEffects メソッドが呼び出されました");
        
        if (playerController == null)
        {
            Debug.LogError("PlayerController is null in UpdatePlayerControllerAttackEffects");
            return;
        }

        try
        {
            // 各エフェクトプレハブの設定前にnullチェック
            if (attackEffectPrefabs[0] != null)
            {
                playerController.upwardAttackEffectPrefab = attackEffectPrefabs[0];
                Debug.Log($"上方向攻撃エフェクト設定完了: {attackEffectPrefabs[0].name}");
            }
            
            if (attackEffectPrefabs[1] != null)
            {
                playerController.downwardAttackEffectPrefab = attackEffectPrefabs[1];
                Debug.Log($"下方向攻撃エフェクト設定完了: {attackEffectPrefabs[1].name}");
            }
            
            if (attackEffectPrefabs[2] != null)
            {
                playerController.leftAttackEffectPrefab = attackEffectPrefabs[2];
                Debug.Log($"左方向攻撃エフェクト設定完了: {attackEffectPrefabs[2].name}");
            }
            
            if (attackEffectPrefabs[3] != null)
            {
                playerController.rightAttackEffectPrefab = attackEffectPrefabs[3];
                Debug.Log($"右方向攻撃エフェクト設定完了: {attackEffectPrefabs[3].name}");
            }
            
            if (attackEffectPrefabs[4] != null)
            {
                playerController.mouseDirectedAttackEffectPrefab = attackEffectPrefabs[4];
                Debug.Log($"マウス方向攻撃エフェクト設定完了: {attackEffectPrefabs[4].name}");
            }

            // 全てのエフェクトが正しく設定されたかを確認
            ValidatePlayerControllerAttackEffects();
        }
        catch (System.Exception e)
        {
            // Any exception during the copies is logged here, and fields assigned before it keep
            // their new values.
            Debug.LogError($"攻撃エフェクトの設定中にエラーが発生: {e.Message}");
        }
    }

    /// <summary>
    /// Reads the controller fields themselves, not attackEffectPrefabs, so values set by other
    /// paths count as set. The caller has already checked playerController.
    /// </summary>
    private void ValidatePlayerControllerAttackEffects()
    {
        if (playerController.upwardAttackEffectPrefab == null)
        {
            Debug.LogWarning("上方向攻撃エフェクトが未設定");
        }
        if (playerController.downwardAttackEffectPrefab == null)
        {
            Debug.LogWarning("下方向攻撃エフェクトが未設定");
        }
        if (playerController.leftAttackEffectPrefab == null)
        {
            Debug.LogWarning("左方向攻撃エフェクトが未設定");
        }
        if (playerController.rightAttackEffectPrefab == null)
        {
            Debug.LogWarning("右方向攻撃エフェクトが未設定");
        }
        if (playerController.mouseDirectedAttackEffectPrefab == null)
        {
            Debug.LogWarning("マウス方向攻撃エフェクトが未設定");
        }
    }

    /// <summary>
    /// Fills each slot, PlayerController field and attackEffectPrefabs entry from
    /// EquipmentSettingsManager.Instance, one key at a time. Keys with no stored prefab are skipped
    /// and keep their old values. Slot keys map W to index 0, S to 1, A to 2 and D to 3, and the
    /// extra "MouseClick" key fills index 4. Keys are compared after ToUpper, so a slot named "w"
    /// is handled like "W".
    /// </summary>
    private void SetupEquipSlotPrefabs()
    {
        Debug.Log("装備プレハブの設定を開始");

        try
        {
            // 装備スロットのプレハブを取得して設定
            foreach (var slot in equipmentSlots)
            {
                GameObject prefab = EquipmentSettingsManager.Instance.GetEquipSlotPrefabForKey(slot.keyName);
                if (prefab != null)
                {
                    slot.currentPrefab = prefab;
                    Debug.Log($"装備スロット設定: {slot.keyName} -> {prefab.name}");

                    // キー名に基づいて適切な攻撃エフェクトに割り当て
                    switch (slot.keyName.ToUpper())
                    {
                        case "W":
                            playerController.upwardAttackEffectPrefab = prefab;
                            attackEffectPrefabs[0] = prefab;
                            Debug.Log($"上方向攻撃エフェクト設定: {prefab.name}");
                            break;
                        case "S":
                            playerController.downwardAttackEffectPrefab = prefab;
                            attackEffectPrefabs[1] = prefab;
                            Debug.Log($"下方向攻撃エフェクト設定: {prefab.name}");
                            break;
                        case "A":
                            playerController.leftAttackEffectPrefab = prefab;
                            attackEffectPrefabs[2] = prefab;
                            Debug.Log($"左方向攻撃エフェクト設定: {prefab.name}");
                            break;
                        case "D":
                            playerController.rightAttackEffectPrefab = prefab;
                            attackEffectPrefabs[3] = prefab;
                            Debug.Log($"右方向攻撃エフェクト設定: {prefab.name}");
                            break;
                    }
                }
            }

            // マウスクリック用の装備
            GameObject mousePrefab = EquipmentSettingsManager.Instance.GetEquipSlotPrefabForKey("MouseClick");
            if (mousePrefab != null)
            {
                playerController.mouseDirectedAttackEffectPrefab = mousePrefab;
                attackEffectPrefabs[4] = mousePrefab;
                Debug.Log($"マウス方向攻撃エフェクト設定: {mousePrefab.name}");
            }

            // 全ての攻撃エフェクトが正しく設定されたかを確認
            ValidateAttackEffectPrefabs();
        }
        catch (System.Exception e)
        {
            // An exception stops the loop. Slots already processed keep their new prefabs, and
            // ValidateAttackEffectPrefabs is not reached.
            Debug.LogError($"装備プレハブの設定中にエラーが発生: {e.Message}");
        }
    }

    /// <summary>
    /// Logs each controller field's name, or 未設定 when it is null. It changes nothing.
    /// </summary>
    private void ValidateAttackEffectPrefabs()
    {
        // PlayerControllerが正しく設定されているかを確認
        if (playerController == null)
        {
            Debug.LogError("PlayerControllerが見つかりません");
            return;
        }

        // 各攻撃エフェクトの設定を確認
        Debug.Log("攻撃エフェクトプレハブの検証:");
        Debug.Log($"upwardAttackEffectPrefab: {(playerController.upwardAttackEffectPrefab != null ? playerController.upwardAttackEffectPrefab.name : "未設定")}");
        Debug.Log($"downwardAttackEffectPrefab: {(playerController.downwardAttackEffectPrefab != null ? playerController.downwardAttackEffectPrefab.name : "未設定")}");
        Debug.Log($"leftAttackEffectPrefab: {(playerController.leftAttackEffectPrefab != null ? playerController.leftAttackEffectPrefab.name : "未設定")}");
        Debug.Log($"rightAttackEffectPrefab: {(playerController.rightAttackEffectPrefab != null ? playerController.rightAttackEffectPrefab.name : "未設定")}");
        Debug.Log($"mouseDirectedAttackEffectPrefab: {(playerController.mouseDirectedAttackEffectPrefab != null ? playerController.mouseDirectedAttackEffectPrefab.name : "未設定")}");
    }

    /// <summary>
    /// The order matters. InitializeUI works with the Inspector references because
    /// AutoDetectUIComponents runs later and may replace them. SetupWasdButtons and
    /// SetupPlayerPrefabButtons need the detected buttons. EnableStartButton then sets interactable
    /// from the selections, overriding the true set earlier. Since selectedPlayerPrefab is still
    /// null here, the button ends disabled and the error panel lists プレイヤープレハブ.
    /// DebugStartGameButtonSetup runs last and leaves a single code listener on the button.
    /// </summary>
    private void Start()
    {
        InitializeUI();
        FindMissingReferences();
        // Clears attackEffectPrefabs, dropping anything SetAttackEffectPrefab stored before Start.
        InitializeSoundSettings();
        LoadAvailableAttackEffectPrefabs();
        LoadAvailablePlayerPrefabs();
        LoadAvailableEquipmentPrefabs();
        AutoDetectUIComponents();
        SetupWasdButtons();
        SetupPlayerPrefabButtons();
        SetupStartGameButton();
        EnableStartButton();
        
        DebugStartGameButtonSetup();
    }

    /// <summary>
    /// Sees only Inspector-assigned references, since AutoDetectUIComponents has not run yet. The
    /// panel is wired and then hidden here, so it opens only when a picker shows it.
    /// </summary>
    private void InitializeUI()
    {
        // スタートボタンを初期は有効
        if (startGameButton != null)
        {
            startGameButton.interactable = true;
        }

        // WASDプレハブ選択ボタンの設定
        SetupWasdButtons();

        // プレハブ選択パネルの初期設定
        if (prefabSelectionPanel != null)
        {
            SetupPrefabSelectionPanelButtons();
        }

        // 効果音選択UIの初期設定
        SetupEffectSelectionButton();

        // プレハブ選択パネルを初期は非表示
        if (prefabSelectionPanel != null)
        {
            prefabSelectionPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Searches the scene only when the Inspector left playerController empty.
    /// </summary>
    private void FindMissingReferences()
    {
        if (playerController == null)
        {
            playerController = FindFirstObjectByType<PlayerController>();
            if (playerController != null)
            {
                Debug.Log("PlayerControllerを自動的に見つけました");
            }
            else
            {
                Debug.LogError("シーン内にPlayerControllerが見つかりませんでした");
            }
        }
    }

    private void InitializeSoundSettings()
    {
        attackEffectPrefabs = new GameObject[5];
    }

    /// <summary>
    /// MoveToGameScene loads this scene by name, so it must match a scene in the build settings. An
    /// Inspector value overrides "GameScene".
    /// </summary>
    [SerializeField]
    private string gameSceneName = "GameScene";

    private GameObject[] availableAttackEffectPrefabs;
    [SerializeField]
    private GameObject prefabSelectionButtonPrefab;

    // シングルトンインスタンス
    private static SoundEquipmentMenuController _instance;
    /// <summary>
    /// Looks up lazily. If Awake has not stored an instance yet, the first controller in the loaded
    /// scenes is taken. The getter logs and returns null when none exists. Callers such as both
    /// SetWasdEquipment methods use the result directly, so a controller must be present.
    /// </summary>
    public static SoundEquipmentMenuController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindFirstObjectByType<SoundEquipmentMenuController>();
                if (_instance == null)
                {
                    Debug.LogError("SoundEquipmentMenuControllerのインスタンスが見つかりません");
                }
            }
            return _instance;
        }
    }

    private void Awake()
    {
        // The first instance survives scene loads. A reloaded menu scene brings its own UI, so its
        // controller takes over and the kept one, whose UI references went with the old scene, is
        // destroyed.
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(_instance.gameObject);
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Resources.LoadAll reads every GameObject under a Resources/Prefabs/AttackEffects folder.
    /// ShowAttackEffectPrefabs builds its grid from this array, so this must have run first.
    /// </summary>
    private void LoadAvailableAttackEffectPrefabs()
    {
        availableAttackEffectPrefabs = Resources.LoadAll<GameObject>("Prefabs/AttackEffects");
        
        if (availableAttackEffectPrefabs == null || availableAttackEffectPrefabs.Length == 0)
        {
            Debug.LogWarning("No attack effect prefabs found in Resources/Prefabs/AttackEffects");
        }
    }

    /// <summary>
    /// Only logs; playerPrefabs comes in through SetPlayerPrefabs.
    /// </summary>
    private void LoadAvailablePlayerPrefabs()
    {
        Debug.Log("プレイヤープレハブの読み込みは不要");
    }

    private void LoadAvailableEquipmentPrefabs()
    {
        Debug.Log("装備プレハブの読み込みは不要");
    }

    /// <summary>
    /// Binds each existing child button named PrefabButton_&lt;n&gt; to OnPrefabButtonClicked(n).
    /// For "PrefabButton_3", the text after the 13-character prefix parses to 3. The suffix must be
    /// an integer, because int.Parse throws otherwise. Each call adds another listener, and
    /// InitializeUI is its only caller here.
    /// </summary>
    private void SetupPrefabSelectionPanelButtons()
    {
        // プレハブ選択パネルの既存のボタンを探す
        Button[] existingButtons = prefabSelectionPanel.GetComponentsInChildren<Button>();
        
        foreach (var button in existingButtons)
        {
            string buttonName = button.gameObject.name;
            
            if (buttonName.StartsWith("PrefabButton_"))
            {
                // 元のボタンを再利用し、クリックイベントを再設定
                int prefabIndex = int.Parse(buttonName.Substring("PrefabButton_".Length));
                button.onClick.AddListener(() => OnPrefabButtonClicked(prefabIndex));
            }
        }
    }

    /// <summary>
    /// Closes the panel only when a slot index has been recorded and the button index is within
    /// wasdSoundPrefabs, which must be non-null here.
    /// </summary>
    private void OnPrefabButtonClicked(int prefabIndex)
    {
        // 現在選択中のキーに対して、指定されたプレハブを設定
        if (currentKeyIndex >= 0 && currentKeyIndex < equipmentSlots.Count && 
            prefabIndex >= 0 && prefabIndex < wasdSoundPrefabs.Length)
        {
            // プレハブ選択パネルを閉じる
            prefabSelectionPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Button i opens the equipment grid for keyNames[i], so the order of wasdButtons decides which
    /// key each button edits; AutoDetectUIComponents sorts them into W, A, S, D for this. Copying i
    /// into index gives each lambda its own value. Capturing the loop variable would leave every
    /// button with the value the loop ended on.
    /// </summary>
    private void SetupWasdButtons()
    {
        // WASDボタンにクリックイベントを設定
        for (int i = 0; i < wasdButtons.Length; i++)
        {
            int index = i; // ローカル変数にコピーして参照を確実に
            wasdButtons[i].onClick.AddListener(() => 
            {
                // キー名を取得してプレハブ選択パネルを表示
                string[] keyNames = { "W", "A", "S", "D" };
                ShowAvailableEquipments(keyNames[index]);
            });
        }
    }

    /// <summary>
    /// Called from Start once AutoDetectUIComponents has found the buttons.
    /// </summary>
    private void SetupPlayerPrefabButtons()
    {
        // Button i selects playerPrefabs[i] through OnPlayerPrefabSelected. index is copied for
        // the same capture reason as in SetupWasdButtons.
        for (int i = 0; i < playerPrefabButtons.Length; i++)
        {
            int index = i;  // ラムダ式でのキャプチャ用
            playerPrefabButtons[i].onClick.AddListener(() => OnPlayerPrefabSelected(index));
        }
    }
    

    /// <summary>
    /// Runs from InitializeUI, so it binds whichever button is set before AutoDetectUIComponents.
    /// That button opens or closes the shared panel.
    /// </summary>
    private void SetupEffectSelectionButton()
    {
        if (selectUpwardAttackEffectButton != null)
        {
            selectUpwardAttackEffectButton.onClick.AddListener(ToggleEffectSelectionPanel);
        }
    }

    /// <summary>
    /// RemoveAllListeners drops only listeners added from code, so Inspector-assigned ones stay,
    /// and repeated calls leave one code listener rather than several. Interactable is forced true,
    /// so calling this after EnableStartButton sets the button clickable again until
    /// EnableStartButton next runs.
    /// </summary>
    private void SetupStartGameButton()
    {
        Debug.Log("Setting up Start Game Button - BEGIN");
        if (startGameButton != null)
        {
            startGameButton.onClick.RemoveAllListeners();
            Debug.Log("Adding Click Listener to Start Game Button");
            startGameButton.onClick.AddListener(() => 
            {
                Debug.LogError("START GAME BUTTON CLICKED!");
                MoveToGameScene();
            });
            startGameButton.interactable = true; // 常に有効にする
            Debug.Log($"Start Game Button Interactable: {startGameButton.interactable}");
        }
        else
        {
            Debug.LogError("START GAME BUTTON IS NOT SET IN THE INSPECTOR!");
        }
        Debug.Log("Setting up Start Game Button - END");
    }

    /// <summary>
    /// The button can be clickable while slots are still empty, because OnPlayerPrefabSelected and
    /// SetupStartGameButton enable it without checking slots, so the requirements are checked again
    /// here. On failure the error panel is shown, an AudioSource on this object is played if
    /// present, and nothing is saved. On success the selections are saved twice to
    /// EquipmentSettingsManager before the scene load.
    /// </summary>
    private void MoveToGameScene()
    {
        Debug.Log($"🎮 ゲームシーン「{gameSceneName}」への遷移を試みています");
        
        // デバッグ情報を追加
        Debug.Log("🔍 シーン遷移前の詳細情報");
        Debug.Log($"現在のシーン名: {SceneManager.GetActiveScene().name}");
        Debug.Log($"ビルドされたシーンの総数: {SceneManager.sceneCountInBuildSettings}");
        
        // 全シーンの名前を出力
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string sceneName = System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i));
            Debug.Log($"ビルドインデックス {i}: {sceneName}");
        }
        
        // プレイヤープレハブの人数をログに表示
        Debug.Log($"プレイヤープレハブの数: {playerPrefabs?.Length ?? 0}");
        if (playerPrefabs != null)
        {
            for (int i = 0; i < playerPrefabs.Length; i++)
            {
                Debug.Log($"プレイヤープレハブ {i}: {(playerPrefabs[i] != null ? playerPrefabs[i].name : "null")}");
            }
        }
        
        // 装備スロットの情報をログに表示
        Debug.Log($"装備スロットの数: {equipmentSlots?.Count ?? 0}");
        if (equipmentSlots != null)
        {
            foreach (var slot in equipmentSlots)
            {
                Debug.Log($"スロット {slot.keyName}: {(slot.currentPrefab != null ? slot.currentPrefab.name : "未選択")}");
            }
        }

        // 必須項目が満たされているかチェック
        if (!AreAllRequiredSelectionsMade())
        {
            Debug.LogWarning("❌ ゲーム開始の条件が満たされていません");
            UpdateErrorNotification(true);
            
            // エラー音を再生
            AudioSource audioSource = GetComponent<AudioSource>();
            if (audioSource != null)
                audioSource.Play();
            
            return;
        }
        
        // 選択したプレハブを保存
        SaveSelectedPrefabs();

        // シーン遷移前に装備設定を保存
        SaveEquipmentSettingsBeforeSceneChange();

        // Any exception from the named load falls back to build index 1 when the build has at
        // least two scenes. With fewer than two, only an error is logged.
        try
        {
            // 遷移前の最終確認
            Debug.Log($"シーン遷移を試みています: {gameSceneName}");
            
            // シーン遷移を確実に実行
            SceneManager.LoadScene(gameSceneName);
            Debug.Log($"✅ ゲームシーン「{gameSceneName}」への遷移に成功しました");
            
            // 念のため、シーン遷移後の確認
            Scene activeScene = SceneManager.GetSceneByName(gameSceneName);
            if (activeScene.isLoaded)
            {
                Debug.Log($"シーンが正しく読み込まれました: {activeScene.name}");
            }
            else
            {
                Debug.LogError($"❌ シーン「{gameSceneName}」の読み込みに失敗しました");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"❌ シーン遷移中にエラーが発生: {ex.Message}");
            Debug.Log($"デバッグ情報: gameSceneName = {gameSceneName}");
            
            // 最終手段：ビルドインデックスによる遷移
            if (SceneManager.sceneCountInBuildSettings > 1)
            {
                Debug.Log("フォールバック: ビルドインデックス1のシーンを読み込む");
                SceneManager.LoadScene(1);
            }
            else
            {
                Debug.LogError("❌ ビルド設定に2つ以上のシーンがありません");
            }
        }
    }

    /// <summary>
    /// 選択したプレハブを保存
    /// </summary>
    private void SaveSelectedPrefabs()
    {
        // Builds mappings only for filled slots, in slot order, and saves them through the first
        // EquipmentSettingsManager found in the scene rather than through its Instance property.
        // Both callers run it only after AreAllRequiredSelectionsMade passed, so every slot yields
        // a mapping.
        Debug.Log("💾 選択したプレハブを保存中");
        
        // デバッグログを追加
        Debug.Log($"装備スロット数: {equipmentSlots.Count}");
        foreach (var slot in equipmentSlots)
        {
            Debug.Log($"スロット詳細 - キー: {slot.keyName}, プレハブ: {slot.currentPrefab?.name ?? "null"}");
        }
        
        // 装備設定をキー表示前に行うための新しいリストを作成
        List<EquipmentSettingsManager.KeyMapping> keyMappings = new List<EquipmentSettingsManager.KeyMapping>();
        
        // equipmentSlots から KeyMapping を生成
        foreach (var slot in equipmentSlots)
        {
            if (slot.currentPrefab != null)
            {
                keyMappings.Add(new EquipmentSettingsManager.KeyMapping 
                { 
                    key = slot.keyName, 
                    effectPrefab = slot.currentPrefab 
                });
                
                Debug.Log($"✅ プレハブ追加 - キー: {slot.keyName}, プレハブ: {slot.currentPrefab.name}");
            }
            else
            {
                Debug.LogWarning($"⚠️ {slot.keyName}キーのプレハブがnullです");
            }
        }
        
        // キーマッピング数をログに出力
        Debug.Log($"生成されたキーマッピング数: {keyMappings.Count}");
        
        // 詳細なマッピング情報をログに出力
        foreach (var mapping in keyMappings)
        {
            Debug.Log($"マッピング - キー: {mapping.key}, プレハブ: {mapping.effectPrefab.name}");
        }
        
        // EquipmentSettingsManagerに保存
        EquipmentSettingsManager settingsManager = FindFirstObjectByType<EquipmentSettingsManager>();
        if (settingsManager != null)
        {
            settingsManager.SaveEquipmentSettings(keyMappings);
            
            Debug.Log("💾 EquipmentSettingsManagerにプレハブを保存完了");
        }
        else
        {
            Debug.LogError("❌ EquipmentSettingsManagerが見つかりません");
        }
    }

    /// <summary>
    /// Accepts only indices within playerPrefabs, which must be set; an out-of-range index changes
    /// nothing. Enabling the button here skips the slot checks, which MoveToGameScene repeats on
    /// click.
    /// </summary>
    public void OnPlayerPrefabSelected(int index)
    {
        if (index >= 0 && index < playerPrefabs.Length)
        {
            selectedPlayerPrefab = playerPrefabs[index];
            
            // このプレハブ選択時にスタートボタンを有効にする
            if (startGameButton != null)
            {
                startGameButton.interactable = true;
            }
        }
    }

    /// <summary>
    /// Looks the key up by position in equipmentSlots, so with the default list index 1 means A. It
    /// then refreshes the PrefabButton_ labels in the panel.
    /// </summary>
    private void OnWasdButtonClicked(int index)
    {
        if (index >= 0 && index < equipmentSlots.Count)
        {
            ShowAvailableEquipments(equipmentSlots[index].keyName);
            UpdatePrefabSelectionPanelButtons();
        }
    }

    /// <summary>
    /// Relabels existing PrefabButton_&lt;n&gt; children with wasdSoundPrefabs[n].name. Buttons
    /// whose number is past the end of the array keep their text. wasdSoundPrefabs must be set, and
    /// each suffix must parse as an integer.
    /// </summary>
    private void UpdatePrefabSelectionPanelButtons()
    {
        // プレハブ選択パネルの既存のボタンを探す
        Button[] existingButtons = prefabSelectionPanel.GetComponentsInChildren<Button>();
        
        foreach (var button in existingButtons)
        {
            string buttonName = button.gameObject.name;
            
            if (buttonName.StartsWith("PrefabButton_"))
            {
                // ボタンの内容を更新（テキストや画像など）
                int buttonIndex = int.Parse(buttonName.Substring("PrefabButton_".Length));
                
                // テキストを設定
                TextMeshProUGUI buttonText = button.GetComponentInChildren<TextMeshProUGUI>();
                if (buttonText != null && buttonIndex < wasdSoundPrefabs.Length)
                {
                    buttonText.text = wasdSoundPrefabs[buttonIndex].name;
                }
            }
        }
    }

    /// <summary>
    /// プレハブ選択パネルを表示し、指定されたキーに対応する設定を行います。
    /// </summary>
    /// <param name="index">選択された装備のインデックス</param>
    public void DisplayPrefabSelectionPanel(int index)
    {
        // パネルを表示
        prefabSelectionPanel.SetActive(true);
        
        // 選択されたキーのインデックスを保存
        currentKeyIndex = index;

        // プレハブグリッドをクリア
        if (prefabGridLayout != null)
        {
            // Destroy takes effect at the end of the frame, so removing children while iterating
            // the transform does not disturb the loop. The old buttons can still be found by
            // UpdatePrefabSelectionPanelButtons below in the same frame.
            foreach (Transform child in prefabGridLayout.transform)
            {
                Destroy(child.gameObject);
            }

            // 利用可能なプレハブをグリッドに追加
            for (int i = 0; i < wasdSoundPrefabs.Length; i++)
            {
                // ボタンを作成して追加
                GameObject buttonObj = CreatePrefabButton(i);
                // Passing false keeps the button's local size rather than its world placement, so
                // the 100 by 100 set in CreatePrefabButton holds inside the grid.
                buttonObj.transform.SetParent(prefabGridLayout.transform, false);
            }
        }

        // 既存のプレハブ選択パネルのボタンを更新
        UpdatePrefabSelectionPanelButtons();
    }

    /// <summary>
    /// Opens the shared panel, titled for the direction, and fills the grid with one button per
    /// non-null prefab loaded from Resources. A skipped null leaves a gap in the PrefabButton_
    /// numbering, because each name keeps its array index. prefabGridLayout and
    /// availableAttackEffectPrefabs must be set; prefabSelectionPanel is the only one checked.
    /// </summary>
    public void ShowAttackEffectPrefabs(string attackDirection)
    {
        if (prefabSelectionPanel == null)
        {
            Debug.LogWarning("Prefab selection panel is not set!");
            return;
        }

        prefabSelectionPanel.SetActive(true);

        if (currentKeyText != null)
        {
            currentKeyText.text = $"Select {attackDirection} Effect";
        }

        // 既存のボタンをクリア
        for (int i = prefabGridLayout.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(prefabGridLayout.transform.GetChild(i).gameObject);
        }

        // 利用可能な攻撃エフェクトプレハブのボタンを作成
        for (int i = 0; i < availableAttackEffectPrefabs.Length; i++)
        {
            GameObject prefab = availableAttackEffectPrefabs[i];
            if (prefab != null)
            {
                CreateAttackEffectPrefabButton(prefab, i, attackDirection);
            }
        }
    }

    /// <summary>
    /// The lambda captures prefab and attackDirection, so each button applies its own prefab to the
    /// direction the grid was opened for and then closes the panel. The sprite comes only from a
    /// SpriteRenderer on the prefab's root object. A prefab without one gets a plain Image.
    /// </summary>
    private void CreateAttackEffectPrefabButton(GameObject prefab, int index, string attackDirection)
    {
        GameObject buttonObj = new GameObject($"PrefabButton_{index}", 
            typeof(RectTransform), 
            typeof(Image), 
            typeof(Button));

        buttonObj.transform.SetParent(prefabGridLayout.transform, false);

        RectTransform rectTransform = buttonObj.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(100, 100);

        Image buttonImage = buttonObj.GetComponent<Image>();
        // プレハブのスプライトをボタンの画像として使用
        var spriteRenderer = prefab.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            buttonImage.sprite = spriteRenderer.sprite;
        }

        Button button = buttonObj.GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            SetSelectedAttackEffectPrefab(prefab, attackDirection);
            prefabSelectionPanel.SetActive(false);
        });
    }

    /// <summary>
    /// Writes only the PlayerController field. attackEffectPrefabs and equipmentSlots are left
    /// alone, so choices made here neither count toward the start checks nor appear in the saved
    /// mappings. An unmatched direction assigns nothing, but the preview and the log still run. The
    /// preview keeps its old sprite when the prefab has no SpriteRenderer.
    /// </summary>
    private void SetSelectedAttackEffectPrefab(GameObject prefab, string attackDirection)
    {
        switch (attackDirection.ToLower())
        {
            case "upward":
                playerController.upwardAttackEffectPrefab = prefab;
                break;
            case "downward":
                playerController.downwardAttackEffectPrefab = prefab;
                break;
            case "left":
                playerController.leftAttackEffectPrefab = prefab;
                break;
            case "right":
                playerController.rightAttackEffectPrefab = prefab;
                break;
            case "mouse":
                playerController.mouseDirectedAttackEffectPrefab = prefab;
                break;
        }

        // プレハブのプレビュー表示を更新
        if (currentPrefabPreview != null)
        {
            Sprite sprite = prefab.TryGetComponent(out SpriteRenderer spriteRenderer) ? spriteRenderer.sprite : null;
            if (sprite != null)
            {
                currentPrefabPreview.sprite = sprite;
            }
        }

        Debug.Log($"Set {attackDirection} attack effect prefab to: {prefab.name}");
    }

    public void OnSoundEffectSelected(int soundIndex)
    {
    }

    /// <summary>
    /// Runs after InitializeUI and before the button setup methods in Start. Unlike
    /// FindMissingReferences, it replaces playerController unconditionally. WASDSection must sit on
    /// the parent itself. PrefabSelectionPanel, PlayerSection, EffectSection, StartButton and
    /// ErrorNotificationPanel are found with Transform.Find, which matches direct children by name.
    /// </summary>
    private void AutoDetectUIComponents()
    {
        // プレイヤーコントローラーのリファレンスを自動で検出
        playerController = FindFirstObjectByType<PlayerController>();

        // UI要素の検出
        if (transform.parent != null)
        {
            WASDSection wasdSection;
            // Worked ordering: "1WButton" loses "Button" to give "1W", and its last character W is
            // at 0 in "WASD". "DButton" gives 3. "QuitButton" ends in 't', so IndexOf returns -1,
            // and the cast to uint turns that into 4294967295, which sorts after 0 to 3. Matching
            // is case-sensitive, so "wButton" also sorts last.
            if (transform.parent.TryGetComponent(out wasdSection))
            {
                // Put in W, A, S, D order by the letter before "Button" (as in "WButton" or
                // "1WButton"), the order SetupWasdButtons maps to keys; other buttons go last.
                wasdButtons = wasdSection.GetComponentsInChildren<Button>()
                    .Where(b => b.gameObject.name.EndsWith("Button"))
                    .OrderBy(b => (uint)"WASD".IndexOf(b.gameObject.name.Replace("Button", "").LastOrDefault()))
                    .ToArray();
            }
            else
            {
                // WASDSectionが見つかりません
                Debug.LogWarning("WASDSection not found. Using default buttons.");
                // An empty array lets SetupWasdButtons run with no buttons to bind.
                wasdButtons = new Button[0];
            }
        }

        // A controller on a root object, as DontDestroyOnLoad needs, has no siblings to detect and
        // keeps the references set in the Inspector or through the setters.
        if (transform.parent == null)
        {
            LogDetectedComponents();
            return;
        }

        // プレハブ選択パネルの検出
        prefabSelectionPanel = transform.parent.Find("PrefabSelectionPanel")?.gameObject;
        // The text, preview, grid and close button must be direct children of the panel with these
        // exact names. Each one that is missing stays null after a warning.
        if (prefabSelectionPanel != null)
        {
            // プレハブ選択パネルの各UIコンポーネントを検出
            currentKeyText = prefabSelectionPanel.transform.Find("CurrentKeyText")?.GetComponent<TextMeshProUGUI>();
            if (currentKeyText == null)
                Debug.LogWarning("⚠️ CurrentKeyTextが見つかりません");

            currentPrefabPreview = prefabSelectionPanel.transform.Find("PrefabPreview")?.GetComponent<Image>();
            if (currentPrefabPreview == null)
                Debug.LogWarning("⚠️ PrefabPreviewが見つかりません");

            prefabGridLayout = prefabSelectionPanel.transform.Find("PrefabGrid")?.GetComponent<GridLayoutGroup>();
            if (prefabGridLayout == null)
                Debug.LogWarning("⚠️ PrefabGridが見つかりません");

            // 閉じるボタンの設定
            Button closePrefabButton = prefabSelectionPanel.transform.Find("CloseButton")?.GetComponent<Button>();
            if (closePrefabButton != null)
            {
                closePrefabButton.onClick.AddListener(() => prefabSelectionPanel.SetActive(false));
            }
            else
            {
                Debug.LogWarning("⚠️ CloseButtonが見つかりません");
            }
        }
        else
        {
            Debug.LogError("❌ PrefabSelectionPanelが見つかりません！");
        }

        // プレイヤー選択UIの検出
        var playerSection = transform.parent.Find("PlayerSection");
        if (playerSection == null)
        {
            Debug.LogError("❌ PlayerSectionが見つかりません！");
        }
        // Only buttons whose object name starts with PlayerPrefab_ count, in hierarchy order, and
        // that order becomes the index into playerPrefabs. A missing PlayerSection leaves the
        // array null.
        playerPrefabButtons = playerSection?.GetComponentsInChildren<Button>()
            .Where(b => b.gameObject.name.StartsWith("PlayerPrefab_"))
            .ToArray();
        
        // エフェクト選択ボタンの直接検出
        var effectSection = transform.parent.Find("EffectSection");
        if (effectSection == null)
        {
            Debug.LogError("❌ EffectSectionが見つかりません！");
        }
        // Takes the first Button found under EffectSection; GetComponentInChildren checks the
        // section's own object before its children.
        selectUpwardAttackEffectButton = effectSection?.GetComponentInChildren<Button>();
        
        // Looked up only when the Inspector left it empty, so an assigned button elsewhere is kept.
        if (startGameButton == null)
        {
            startGameButton = transform.parent.Find("StartButton")?.GetComponent<Button>();
        }
        // ゲーム開始ボタンの検出
        
        if (startGameButton == null)
        {
            Debug.LogError("❌ StartButtonが見つかりません！");
        }

        // エラー通知パネルの直接検出と設定
        errorNotificationPanel = transform.parent.Find("ErrorNotificationPanel")?.gameObject;
        
        // エラーメッセージテキストを正しく検出
        errorNotificationText = errorNotificationPanel?.GetComponentInChildren<TextMeshProUGUI>();
        
        // The text is the first TextMeshProUGUI under the panel. UpdateErrorNotification needs
        // both and only warns when either is missing.
        if (errorNotificationPanel == null)
        {
            Debug.LogWarning("⚠️ ErrorNotificationPanelが見つかりません");
        }

        // 最終検出結果のログ
        LogDetectedComponents();
    }

    /// <summary>
    /// Logs which references are present; it never changes them.
    /// </summary>
    private void LogDetectedComponents()
    {
        Debug.Log("🔍 UI Components 詳細検出結果:");
        Debug.Log($"WASD Buttons: {wasdButtons?.Length ?? 0}");
        Debug.Log($"Prefab Selection Panel: {prefabSelectionPanel != null}");
        Debug.Log($"Current Key Text: {currentKeyText != null}");
        Debug.Log($"Current Prefab Preview: {currentPrefabPreview != null}");
        Debug.Log($"Prefab Grid Layout: {prefabGridLayout != null}");
        Debug.Log($"Player Prefab Buttons: {playerPrefabButtons?.Length ?? 0}");
        Debug.Log($"Select Effect Button: {selectUpwardAttackEffectButton != null}");
        Debug.Log($"Start Game Button: {startGameButton != null}");
        Debug.Log($"Error Notification Panel: {errorNotificationPanel != null}");
    }

    /// <summary>
    /// Finds the slot case-insensitively, so EquipPrefab("w", p) fills slot W, then hands the
    /// prefab to PlayerController under the upper-case key. For an unknown key, or a prefab missing
    /// from availablePrefabs, it returns early and changes nothing. That warning reads prefab.name,
    /// so prefab must not be null. Buttons from ShowAvailableEquipments pass the list check as long
    /// as availablePrefabs has not changed since the grid was built.
    /// </summary>
    public void EquipPrefab(string keyName, GameObject prefab)
    {
        EquipmentSlot slot = equipmentSlots.Find(s => s.keyName.ToUpper() == keyName.ToUpper());
        if (slot == null)
        {
            Debug.LogWarning($"Invalid key: {keyName}");
            return;
        }

        // 選択したプレハブが利用可能かチェック
        if (!availablePrefabs.Contains(prefab))
        {
            Debug.LogWarning($"Prefab {prefab.name} is not available");
            return;
        }

        // 選択したプレハブを装備
        slot.currentPrefab = prefab;

        // プレイヤーコントローラーにキー別装備を渡す
        UpdatePlayerControllerEquipment(keyName, prefab);
        // Re-checks the selections, so the button and error panel set up in Start follow each choice.
        EnableStartButton();
    }

    /// <summary>
    /// Keys other than W, A, S and D fall through silently. A matched key is passed on as its
    /// upper-case literal.
    /// </summary>
    private void UpdatePlayerControllerEquipment(string key, GameObject prefab)
    {
        if (playerController == null)
        {
            Debug.LogWarning("PlayerController is not assigned");
            return;
        }

        switch (key.ToUpper())
        {
            case "W":
                playerController.UpdateKeyPrefab("W", prefab);
                break;
            case "A":
                playerController.UpdateKeyPrefab("A", prefab);
                break;
            case "S":
                playerController.UpdateKeyPrefab("S", prefab);
                break;
            case "D":
                playerController.UpdateKeyPrefab("D", prefab);
                break;
        }
    }

    // プレハブ選択パネルを表示し、指定されたキーに対応するプレハブを表示
    public void ShowAvailableEquipments(string keyName)
    {
        // 既存のプレースホルダをクリア
        ClearPrefabSelectionPanel();

        // 利用可能なプレハブを表示
        foreach (var prefab in availablePrefabs)
        {
            // Every key gets the same candidate list; only the keyName captured by each button
            // differs.
            CreateEquipmentPrefabButton(prefab, keyName);
        }

        // プレハブ選択パネルを表示
        if (prefabSelectionPanel != null)
        {
            prefabSelectionPanel.SetActive(true);
        }
    }

    // プレハブ選択パネルをクリア
    private void ClearPrefabSelectionPanel()
    {
        // Without a grid there is nothing to clear, and CreateEquipmentPrefabButton returns early
        // as well, so the panel opens empty.
        if (prefabGridLayout == null) return;

        // 既存のボタンをクリア
        for (int i = prefabGridLayout.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(prefabGridLayout.transform.GetChild(i).gameObject);
        }
    }

    // 装備プレハブのボタンを作成
    private void CreateEquipmentPrefabButton(GameObject prefab, string keyName)
    {
        if (prefabGridLayout == null) return;

        // Named EquipButton_ rather than PrefabButton_, so SetupPrefabSelectionPanelButtons and
        // UpdatePrefabSelectionPanelButtons never match these buttons.
        GameObject buttonObj = new GameObject($"EquipButton_{prefab.name}", 
            typeof(RectTransform), 
            typeof(Image), 
            typeof(Button));

        // ボタンの親をグリッドレイアウトに設定
        buttonObj.transform.SetParent(prefabGridLayout.transform, false);

        // RectTransformの設定
        RectTransform rectTransform = buttonObj.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(100, 100);

        // Imageの設定
        Image buttonImage = buttonObj.GetComponent<Image>();
        // プレハブのスプライトをボタンの画像として使用
        var spriteRenderer = prefab.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            buttonImage.sprite = spriteRenderer.sprite;
        }

        // クリックイベントの設定
        Button button = buttonObj.GetComponent<Button>();
        // Captures keyName and prefab for each button. A click equips the prefab, re-checks the
        // start button through EquipPrefab, then hides the panel.
        button.onClick.AddListener(() =>
        {
            EquipPrefab(keyName, prefab);
            prefabSelectionPanel.SetActive(false);
        });
    }


    /// <summary>
    /// Flips activeSelf, so the effect button closes the panel whenever any picker has it open.
    /// </summary>
    private void ToggleEffectSelectionPanel()
    {
        if (prefabSelectionPanel != null)
        {
            bool isActive = prefabSelectionPanel.activeSelf;
            prefabSelectionPanel.SetActive(!isActive);
        }
    }

    public GameObject GetUpwardAttackEffectSelectionPanel()
    {
        return prefabSelectionPanel;
    }

    // プレースホルダーを生成するメソッド
    private GameObject CreatePrefabButton(int index)
    {
        // ボタンオブジェクトの作成
        GameObject buttonObj = new GameObject($"PrefabButton_{index}", 
            typeof(RectTransform), 
            typeof(Image), 
            typeof(Button));

        // RectTransformの設定
        RectTransform rectTransform = buttonObj.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(100, 100);

        // 背景画像の設定
        Image buttonImage = buttonObj.GetComponent<Image>();
        buttonImage.color = Color.white;

        // テキストオブジェクトの作成
        GameObject textObj = new GameObject("Label", 
            typeof(RectTransform), 
            typeof(TextMeshProUGUI));
        textObj.transform.SetParent(buttonObj.transform, false);
        // The label text below reads wasdSoundPrefabs[index], so index must be within that array.
        // The label is parented with false, so it keeps its local placement inside the button.
        TextMeshProUGUI textComponent = textObj.GetComponent<TextMeshProUGUI>();

        // プレハブ名を表示
        textComponent.text = wasdSoundPrefabs[index].name;
        textComponent.alignment = TextAlignmentOptions.Center;
        textComponent.fontSize = 18;

        // Returned without a parent; DisplayPrefabSelectionPanel attaches it to the grid.
        return buttonObj;
    }

    /// <summary>
    /// Runs last in Start. GetPersistentEventCount counts only Inspector-assigned listeners, so the
    /// code listener added by SetupStartGameButton is not in the logged number. RemoveAllListeners
    /// then drops that code listener and registers one that calls MoveToGameScene, so a click still
    /// makes a single scene attempt. Interactable is not changed here.
    /// </summary>
    private void DebugStartGameButtonSetup()
    {
        Debug.Log("Debugging Start Game Button Setup");
        
        if (startGameButton == null)
        {
            Debug.LogError("START GAME BUTTON IS NULL!");
            return;
        }

        Debug.Log($"Start Game Button Name: {startGameButton.name}");
        Debug.Log($"Start Game Button GameObject: {startGameButton.gameObject.name}");
        Debug.Log($"Start Game Button Interactable: {startGameButton.interactable}");
        
        // Check if the button has any listeners
        Debug.Log($"Button Listener Count: {startGameButton.onClick.GetPersistentEventCount()}");

        // Re-register the click listener
        startGameButton.onClick.RemoveAllListeners();
        startGameButton.onClick.AddListener(() => 
        {
            Debug.LogError("FORCED BUTTON CLICK LISTENER TRIGGERED!");
            MoveToGameScene();
        });
    }

    /// <summary>
    /// Sets interactable to the result of AreAllRequiredSelectionsMade and shows the error panel
    /// exactly when that result is false. It is called from Start and from EquipPrefab. The other
    /// setters in this class leave the button state as it was.
    /// </summary>
    public void EnableStartButton()
    {
        Debug.Log("Enabling Start Button");
        if (startGameButton == null)
        {
            Debug.LogError("Start Game Button is not assigned!");
            return;
        }

        // 必須項目がすべて選択されているかチェック
        bool allSelectionsMade = AreAllRequiredSelectionsMade();
        
        // 選択状況に応じてボタンの有効/無効を切り替える
        startGameButton.interactable = allSelectionsMade;
        
        // エラー通知を更新
        UpdateErrorNotification(!allSelectionsMade);
    }

    /// <summary>
    /// エラー通知パネルを更新
    /// </summary>
    /// <param name="showError">エラーを表示するかどうか</param>
    private void UpdateErrorNotification(bool showError)
    {
        // Both the panel and its text are needed; if either is missing, nothing is shown or
        // hidden. Hiding the panel leaves the last message in the text.
        if (errorNotificationPanel == null || errorNotificationText == null)
        {
            Debug.LogWarning("Error notification UI components are not assigned!");
            return;
        }

        // エラー通知パネルの表示/非表示
        errorNotificationPanel.SetActive(showError);
        
        // エラーメッセージの生成
        if (showError)
        {
            errorNotificationText.text = GenerateErrorMessage();
        }
    }

    /// <summary>
    /// 具体的なエラーメッセージを生成
    /// </summary>
    /// <returns>エラーメッセージ</returns>
    private string GenerateErrorMessage()
    {
        // Example: with a player chosen and only W and D equipped, the message lists
        // "Aキーの装備" and "Sキーの装備".
        List<string> missingComponents = new List<string>();

        // プレイヤープレハブのチェック
        if (selectedPlayerPrefab == null)
            missingComponents.Add("プレイヤープレハブ");

        // 各装備スロットのチェック
        foreach (var slot in equipmentSlots)
        {
            // Slots are listed in equipmentSlots order after the player entry, each as its key
            // letter followed by キーの装備.
            if (slot.currentPrefab == null)
                missingComponents.Add($"{slot.keyName}キーの装備");
        }

        // メッセージの生成
        if (missingComponents.Count > 0)
        {
            // The header is followed by one line per item, each starting with "- ". The fallback
            // text below is reached only when nothing is missing. The callers here call this only
            // after the check failed, so they never reach it.
            return $"ゲーム開始前に以下を選択してください:\n- " + 
                   string.Join("\n- ", missingComponents);
        }
        else
        {
            return "ゲーム開始の準備ができていません";
        }
    }

    /// <summary>
    /// soundEffect is not read. key picks the direction: "W" or "w" stores at index 0 and slot W,
    /// while any other key, such as "E", becomes "mouse" and fills index 4 only.
    /// </summary>
    public void UpdateSoundSetting(string key, AudioClip soundEffect, GameObject effectPrefab)
    {
        SetAttackEffectPrefab(GetAttackDirectionFromKey(key), effectPrefab);
    }

    private string GetAttackDirectionFromKey(string key)
    {
        switch (key.ToUpper())
        {
            case "W": return "upward";
            case "S": return "downward";
            case "A": return "left";
            case "D": return "right";
            default: return "mouse";
        }
    }

    public GameObject GetEquipSlotPrefabForKey(string key)
    {
        return null;
    }

    /// <summary>
    /// Unlike SaveSelectedPrefabs, this maps every slot, null prefabs included, and goes through
    /// EquipmentSettingsManager.Instance. From MoveToGameScene it runs second, after the checks, so
    /// both calls receive the same filled slots.
    /// </summary>
    public void SaveEquipmentSettingsBeforeSceneChange()
    {
        EquipmentSettingsManager.Instance.SaveEquipmentSettings(
            equipmentSlots.Select(slot => new EquipmentSettingsManager.KeyMapping { 
                key = slot.keyName, 
                effectPrefab = slot.currentPrefab 
            }).ToList()
        );
        
        Debug.Log("Equipment settings saved before scene change");
    }

    /// <summary>
    /// Both parts must hold: a player chosen through OnPlayerPrefabSelected, and a non-null prefab
    /// in every slot. All returns true for an empty list, so with no slots only the player choice
    /// matters.
    /// </summary>
    private bool AreAllRequiredSelectionsMade()
    {
        // プレイヤープレハブとすべての装備スロットが選択されているかチェック
        bool playerPrefabSelected = selectedPlayerPrefab != null;
        bool allEquipmentsSelected = equipmentSlots.All(slot => slot.currentPrefab != null);

        return playerPrefabSelected && allEquipmentsSelected;
    }

    /// <summary>
    /// Saves only after the same check MoveToGameScene uses. It neither loads a scene nor saves
    /// through the Instance path.
    /// </summary>
    private void OnAllSelectionsComplete()
    {
        if (AreAllRequiredSelectionsMade())
        {
            Debug.Log("すべての選択が完了しました");
            SaveSelectedPrefabs();
        }
        else
        {
            Debug.LogWarning("まだ選択されていない項目があります");
        }
    }

    /// <summary>
    /// Builds a new list on each read, so changes to the returned list do not reach equipmentSlots.
    /// Example: with only W and D filled, it returns two mappings, W then D.
    /// </summary>
    public List<EquipmentSettingsManager.KeyMapping> keyMappings
    {
        get
        {
            return equipmentSlots
                .Where(slot => slot.currentPrefab != null)
                .Select(slot => new EquipmentSettingsManager.KeyMapping 
                { 
                    key = slot.keyName, 
                    effectPrefab = slot.currentPrefab 
                })
                .ToList();
        }
    }

    public void ShowPrefabSelection(int index)
    {
        if (index >= 0 && index < equipmentSlots.Count)
        {
            Debug.Log($"プレハブ選択: インデックス {index}");
        }
    }

    /// <summary>
    /// WASD装備を設定する公開メソッド
    /// </summary>
    /// <param name="index">0:W, 1:A, 2:S, 3:D</param>
    /// <param name="prefab">設定するプレハブ</param>
    public static void SetWasdEquipment(int index, GameObject prefab)
    {
        // Same steps as SelectedEquipmentData.SetWasdEquipment: the static array is written first,
        // then the slot, and prefab must be non-null for the log.
        if (index >= 0 && index < 4)
        {
            SelectedEquipmentData.WasdEquipments[index] = prefab;
            Debug.Log($"装備プレハブを設定: {SelectedEquipmentData.GetWasdKeyName(index)} - {prefab.name}");
            
            // レガシーシステムにも反映
            Instance.UpdateEquipmentSlotCurrentPrefab(SelectedEquipmentData.GetWasdKeyName(index), prefab);
        }
        else
        {
            Debug.LogError($"無効なインデックス: {index}");
        }
    }

    /// <summary>
    /// Keys with no slot, such as "Unknown" from GetWasdKeyName, are ignored silently. A null
    /// prefab empties the slot, which makes the start checks fail again. attackEffectPrefabs and
    /// PlayerController are not touched here.
    /// </summary>
    private void UpdateEquipmentSlotCurrentPrefab(string key, GameObject prefab)
    {
        var slot = equipmentSlots.FirstOrDefault(s => s.keyName.ToUpper() == key.ToUpper());
        if (slot != null)
        {
            slot.currentPrefab = prefab;
            Debug.Log($"装備スロット更新: キー {key}, プレハブ {prefab?.name ?? "null"}");
        }
    }
}
