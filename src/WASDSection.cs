using UnityEngine;

/// <summary>
/// WASDキーボタンの親に付ける目印。SoundEquipmentMenuControllerがボタンを探すのに使う
/// </summary>
public class WASDSection : MonoBehaviour
{
}
