/*
 * Wires two UI buttons to scene loads by name, one to the game scene and one to the start menu,
 * with both names set in the Inspector. Each load is wrapped in try/catch. If it throws, the code
 * falls back to a build-index scene, index 1 for the game and index 0 for the menu, after checking
 * that the build has enough scenes. A missing button only logs a warning, and its method can still
 * be called directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameNavigationController : MonoBehaviour 
{
    [Header("ボタン参照")]
    public Button startGameButton;
    public Button returnToStartMenuButton;
    
    [Header("シーン名")]
    public string startMenuSceneName = "StartMenu";
    public string gameSceneName = "GameScene";
    
    void Start() 
    {
        // Add button click listeners
        if (startGameButton != null)
        {
            startGameButton.onClick.AddListener(StartGame);
        }
        else
        {
            Debug.LogWarning("⚠️ スタートゲームボタンが設定されていません");
        }
        
        if (returnToStartMenuButton != null)
        {
            returnToStartMenuButton.onClick.AddListener(ReturnToStartMenu);
        }
        else
        {
            Debug.LogWarning("⚠️ スタートメニューに戻るボタンが設定されていません");
        }
    }
    
    // ゲームを開始するメソッド
    public void StartGame()
    {
        // Only an exception thrown inside this block leads to the index fallback below.
        try
        {
            // Log the scene transition attempt
            Debug.Log($"シーン遷移を試みています: {gameSceneName}");
            
            // Load the game scene
            SceneManager.LoadScene(gameSceneName);
            
            // Additional logging
            Debug.Log($"✅ ゲームシーン「{gameSceneName}」への遷移に成功しました");
            
            // Verify scene loading
            Scene loadedScene = SceneManager.GetSceneByName(gameSceneName);
            if (loadedScene.isLoaded)
            {
                Debug.Log($"シーンが正しく読み込まれました: {loadedScene.name}");
            }
            else
            {
                Debug.LogError($"❌ シーン「{gameSceneName}」の読み込みに失敗しました");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"シーン遷移中にエラーが発生しました: {e.Message}");
            
            // Additional debug information
            Debug.Log($"デバッグ情報: gameSceneName = {gameSceneName}");
            
            // Fallback scene loading method
            if (SceneManager.sceneCountInBuildSettings > 1)
            {
                Debug.Log("フォールバック: ビルドインデックス1のシーンを読み込む");
                // Index 1 is taken as the game scene, and the count check keeps the fallback from
                // loading an index that is not in the build.
                SceneManager.LoadScene(1);
            }
            else
            {
                Debug.LogError("❌ ビルド設定に2つ以上のシーンがありません");
            }
        }
    }
    
    // スタートメニューに戻るメソッド
    public void ReturnToStartMenu()
    {
        // Follows the same pattern as StartGame but has no loaded-scene check.
        try
        {
            // Log the scene transition attempt
            Debug.Log($"シーン遷移を試みています: {startMenuSceneName}");
            
            // Load the start menu scene
            SceneManager.LoadScene(startMenuSceneName);
            
            // Additional logging
            Debug.Log($"✅ スタートメニューシーン「{startMenuSceneName}」への遷移に成功しました");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"スタートメニューへのシーン遷移中にエラーが発生しました: {e.Message}");
            
            // Fallback scene loading method
            if (SceneManager.sceneCountInBuildSettings > 0)
            {
                Debug.Log("フォールバック: ビルドインデックス0のシーンを読み込む");
                // Index 0 is taken as the start menu; if the build has no scenes, nothing is
                // loaded.
                SceneManager.LoadScene(0);
            }
            else
            {
                Debug.LogError("❌ ビルド設定にシーンがありません");
            }
        }
    }
}
