/*
 * Builds a tile map on an integer grid and fills it with prefab instances parented under this
 * object. GenerateRoomsAndCorridorsMap clears the shared room and tile sets, places rooms, joins
 * consecutive room centers with noise-bent corridors, marks Perlin-noise peaks as special tiles,
 * then derives walls and instantiates everything. Start runs that and then places the player and
 * enemy spawners on random floor tiles, which must follow generation because both read floorTiles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    public GameObject floorTilePrefab;  // フロアタイルのプレハブ
    public GameObject wallTilePrefab;   // 壁タイルのプレハブ
    public GameObject specialTilePrefab; // 特殊タイルのプレハブ
    public GameObject playerPrefab;     // プレイヤーのプレハブ
    
    [Header("Enemy Spawner Settings")]
    public GameObject enemySpawnerPrefab; // エネミースポナーのプレハブ


    
    public int mapWidth = 100;         // マップの幅
    public int mapHeight = 100;        // マップの高さ
    /// <summary>
    /// Number of placement attempts; rooms failing the spacing test are dropped, not retried, so
    /// fewer rooms may exist.
    /// </summary>
    public int roomCount = 15; // 生成するルームの数
    public int minRoomWidth = 5;        // ルームの最小幅
    public int maxRoomWidth = 15;       // ルームの最大幅
    public int minRoomHeight = 5;       // ルームの最小高さ
    public int maxRoomHeight = 15;      // ルームの最大高さ
    /// <summary>
    /// Corridors widen only along x around each step's rounded position.
    /// </summary>
    public int corridorWidth = 1;       // 通路の幅
    public float objectSize = 1.0f;     // オブジェクトのサイズ
    public int numberOfEnemySpawners = 3; // 生成するエネミースポナーの数

    /// <summary>
    /// Scales the minimum center distance required between rooms in IsRoomOverlapping.
    /// </summary>
    public float roomSpacingFactor = 2.0f;  // 部屋間のスペースを広げるための係数
    
    /// <summary>
    /// Used only for special tiles; corridor bending samples noise at a fixed 0.1 scale.
    /// </summary>
    [Header("Noise Settings")]
    public float noiseScale = 0.1f;      // Perlinノイズのスケール


    private List<RectInt> rooms = new List<RectInt>();
    private HashSet<Vector2Int> floorTiles = new HashSet<Vector2Int>();
    private HashSet<Vector2Int> wallTiles = new HashSet<Vector2Int>();
    private HashSet<Vector2Int> specialTiles = new HashSet<Vector2Int>();


    public void GenerateMap()
    {
        GenerateRoomsAndCorridorsMap();
    }
      public void GenerateRoomsAndCorridorsMap()
    {
        InitializeMap();
        GenerateRooms();
        GenerateCorridors();
        // 地形のバリエーションを追加
        AddTerrainVariation();
        DrawMap();
    }

     private void InitializeMap()
    {
        // 既存のゲームオブジェクトをクリア
        foreach (Transform child in transform)
        {
            // Destroy is deferred to the end of the frame, so old tiles linger briefly beside new
            // ones; the player and spawners are not children and are not removed.
            Destroy(child.gameObject);
        }
        rooms.Clear();
        floorTiles.Clear();
        wallTiles.Clear();
        specialTiles.Clear();
    }

    private void GenerateRooms()
    {
        for (int i = 0; i < roomCount; i++)
        {
            // Unity's integer Random.Range excludes its maximum, hence the + 1, so widths fall in
            // 5–15 by default. The x range keeps a margin: for mapWidth 100 and width 15, x runs
            // 1–83, so the room's last column is at most 97.
            int width = Random.Range(minRoomWidth, maxRoomWidth + 1);
            int height = Random.Range(minRoomHeight, maxRoomHeight + 1);
            int x = Random.Range(1, mapWidth - width - 1);
            int y = Random.Range(1, mapHeight - height - 1);

            RectInt room = new RectInt(x, y, width, height);

            if (!IsRoomOverlapping(room))
            {
                rooms.Add(room);
                CreateRoomFloor(room);
            }
        }
    }

    /// <summary>
    /// Rejects a room that intersects an existing one or whose center lies closer than half the sum
    /// of both rooms' widths and heights times roomSpacingFactor; two 10×10 rooms with factor 2
    /// need centers (40 × 0.5) × 2 = 40 apart.
    /// </summary>
    private bool IsRoomOverlapping(RectInt room)
{
    foreach (var existingRoom in rooms)
    {
        // 部屋間の最小間隔を計算（両部屋のサイズを考慮）
        float minDistance = ((room.width + room.height + existingRoom.width + existingRoom.height) * 0.5f) * roomSpacingFactor;

        // 部屋の中心間距離を計算
        Vector2 roomCenter = new Vector2(room.x + room.width / 2f, room.y + room.height / 2f);
        Vector2 existingRoomCenter = new Vector2(existingRoom.x + existingRoom.width / 2f, existingRoom.y + existingRoom.height / 2f);

        // 既存の部屋と重なるか、最小間隔が保たれていない場合
        if (room.Overlaps(existingRoom) || Vector2.Distance(roomCenter, existingRoomCenter) < minDistance)
        {
            return true;
        }
    }
    return false;
}


    /// <summary>
    /// xMax and yMax are exclusive, so exactly width × height tiles are added.
    /// </summary>
    private void CreateRoomFloor(RectInt room)
    {
        for (int x = room.x; x < room.xMax; x++)
        {
            for (int y = room.y; y < room.yMax; y++)
            {
                floorTiles.Add(new Vector2Int(x, y));
            }
        }
    }

    /// <summary>
    /// Links rooms in the order they were accepted, forming one chain; with fewer than two rooms no
    /// corridor is drawn.
    /// </summary>
    private void GenerateCorridors()
    {
        if (rooms.Count <= 1) return;

        List<Vector2Int> roomCenters = rooms.Select(room => GetRoomCenter(room)).ToList();
        for (int i = 0; i < rooms.Count - 1; i++)
        {
            CreateCorridor(roomCenters[i], roomCenters[i + 1]);
        }
    }

    private Vector2Int GetRoomCenter(RectInt room)
    {
        // Integer division rounds down: x 10 with width 5 gives 12.
        return new Vector2Int(room.x + room.width / 2, room.y + room.height / 2);
    }

    private void CreateCorridor(Vector2Int start, Vector2Int end)
    {
        Vector2 currentPos = start;
        Vector2 targetPos = end;

        // Each step moves one unit (no further than the target), bent up to 30 degrees by Perlin
        // noise. The loop ends once it is within 0.5 of the target.
        while (Vector2.Distance(currentPos, targetPos) > 0.5f)
        {
            Vector2 direction = (targetPos - currentPos).normalized;

            // Remaps the 0–1 noise to about −1..1; sampling at the current position means the same
            // spot always bends the path the same way.
            float noiseValue = Mathf.PerlinNoise(currentPos.x * 0.1f, currentPos.y * 0.1f) * 2 - 1;
            direction = Quaternion.Euler(0, 0, noiseValue * 30) * direction;

            currentPos += direction * Mathf.Clamp01(Vector2.Distance(currentPos, targetPos));

            Vector2Int tilePos = new Vector2Int(Mathf.RoundToInt(currentPos.x), Mathf.RoundToInt(currentPos.y));

            for (int i = 0; i < corridorWidth; i++)
            {
                // Offsets center the run on the tile: width 3 gives −1, 0, 1; width 2 gives 0, 1
                // because (2 − 1) / 2 is 0 in integer math.
                Vector2Int corridorTile = new Vector2Int(tilePos.x + (i - (corridorWidth - 1) / 2), tilePos.y);
                floorTiles.Add(corridorTile);
            }
        }
    }
    private void AddTerrainVariation()
    {
        foreach (Vector2Int tile in new HashSet<Vector2Int>(floorTiles))
        {
            // Perlinノイズを使用して台地などのランドマークを作成
            float noiseValue = Mathf.PerlinNoise(tile.x * noiseScale, tile.y * noiseScale);
            // Special tiles stay in floorTiles, so they remain floor and only swap prefab.
            if (noiseValue > 0.7f)
            {
                specialTiles.Add(tile);
            }
        }
    }

    private void DrawMap()
    {
        // 壁タイルの生成
        wallTiles.Clear();
        // A wall is any tile directly up, down, left or right of a floor tile that is not floor
        // itself; diagonals are skipped, so outer room corners get no wall.
        foreach (Vector2Int floorTile in floorTiles)
        {
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    // 斜め移動を除外して、上下左右のみチェック
                    if (Mathf.Abs(x) != Mathf.Abs(y)) // 斜め除外
                    {
                        Vector2Int tile = new Vector2Int(floorTile.x + x, floorTile.y + y);
                        if (!floorTiles.Contains(tile) && !wallTiles.Contains(tile))
                        {
                            wallTiles.Add(tile);
                        }
                    }
                }
            }
        }

        // フロアと特殊タイルの生成
        foreach (Vector2Int tile in floorTiles)
        {
            // A special tile falls back to the floor prefab when no special prefab is set.
            GameObject tilePrefab = specialTiles.Contains(tile) && specialTilePrefab != null 
                ? specialTilePrefab 
                : floorTilePrefab;

            SpawnTile(tile, tilePrefab);
        }

        // 壁の生成
        foreach (Vector2Int tile in wallTiles)
        {
            SpawnTile(tile, wallTilePrefab);
        }
    }

    private void SpawnTile(Vector2Int tile, GameObject tilePrefab)
    {
        if (tilePrefab == null)
        {
            Debug.LogWarning($"タイルプレハブが設定されていません。タイル {tile} をスキップします。");
            return;
        }

        // Grid coordinates scale by objectSize on x and y; every tile sits at z 1.
        Vector3 position = new Vector3(tile.x * objectSize, tile.y * objectSize, 1);
        GameObject tileObject = Instantiate(tilePrefab, position, Quaternion.identity);
        // Parenting lets InitializeMap find and destroy the tile on the next generation.
        tileObject.transform.parent = transform;
    }

    /// <summary>
    /// Places one player on a tile drawn uniformly from floorTiles, possibly a special one; the
    /// instance is not parented and survives regeneration.
    /// </summary>
    private void SpawnPlayer()
    {
        if (playerPrefab == null)
        {
            Debug.LogWarning("プレイヤープレハブが設定されていません。");
            return;
        }

        // フロアタイルが存在するかチェック
        if (floorTiles.Count > 0)
        {
            // ランダムにフロアタイルを選択
            Vector2Int spawnTile = floorTiles.ElementAt(Random.Range(0, floorTiles.Count));
            Vector3 position = new Vector3(spawnTile.x * objectSize, spawnTile.y * objectSize, 1);
            Instantiate(playerPrefab, position, Quaternion.identity);
        }
        else
        {
            Debug.LogWarning("マップにフロアタイルがありません。プレイヤーを配置できません。");
        }
    }
 private void SpawnEnemySpawners()
{
    if (enemySpawnerPrefab == null)
    {
        Debug.LogWarning("エネミースポナーのプレハブが設定されていません。");
        return;
    }

    // スポナーを配置する位置を選択
    if (floorTiles == null || floorTiles.Count == 0)
    {
        Debug.LogWarning("利用可能なフロアタイルがありません。");
        return;
    }

    // Drawing from a copy and removing each pick keeps spawners on distinct tiles without changing
    // floorTiles; the loop stops early when the copy runs out.
    List<Vector2Int> sampleTiles = new List<Vector2Int>(floorTiles);

    for (int i = 0; i < numberOfEnemySpawners; i++)
    {
        if (sampleTiles.Count == 0)
        {
            Debug.LogWarning("十分な床タイルがないためエネミースポナーの生成を中止します。");
            return;
        }

        // ランダムにタイルを選択
        int randomIndex = Random.Range(0, sampleTiles.Count);
        Vector2Int spawnTile = sampleTiles[randomIndex];
        sampleTiles.RemoveAt(randomIndex);

        // スポナーの生成位置
        Vector3 position = new Vector3(spawnTile.x * objectSize, spawnTile.y * objectSize, 0);

        // スポナーをインスタンス化
        Instantiate(enemySpawnerPrefab, position, Quaternion.identity);
    }
}
    /// <summary>
    /// Returns a new list, so changes to it do not touch the map.
    /// </summary>
    public List<Vector2Int> GetFloorTiles()
    {
        // floorTilesプロパティのリストを返す
        return floorTiles.ToList();
    }
    
        /// <summary>
        /// Exposes the live set itself; a caller that adds or removes tiles changes what later
        /// spawns read.
        /// </summary>
        public HashSet<Vector2Int> FloorTiles
    {
        get { return floorTiles; }
    }


   void Start()
    {
        GenerateMap();
        SpawnPlayer();
        SpawnEnemySpawners();
    }
}
