// Stand-in for the game's world: ZNetScene and ZNetView (one client that owns what it made),
// SpawnSystem and SpawnSystemList, Heightmap (square areas of one biome), ZoneSystem (global keys,
// water level), GameCamera, ZInput (the host plays the gamepad) and Utils.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() => instance = this;

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public List<string> GetPrefabNames() => m_prefabs.FindAll(p => p != null).ConvertAll(p => p.name);
    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p != null && p.name == name);
}

public class ZNetView : MonoBehaviour
{
    public bool m_isOwner = true;

    public bool IsValid() => this != null;
    public bool IsOwner() => IsValid() && m_isOwner;
    public void Destroy() => Destroy(gameObject);
}

public class SpawnSystem : MonoBehaviour
{
    [Serializable]
    public class SpawnData
    {
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    // The game starts its zone's spawning here; this world spawns nothing by itself.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { }
}

public class SpawnSystemList
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16,
        AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512
    }

    static readonly List<Heightmap> Areas = new List<Heightmap>();

    public Biome m_biome;
    /// <summary>Side of the square area, centred on the transform.</summary>
    public float m_width = 64f;

    void Awake() => Areas.Add(this);
    void OnDestroy() => Areas.Remove(this);

    /// <summary>The biome of the area holding the point; None outside every area.</summary>
    public static Biome FindBiome(Vector3 point)
    {
        foreach (Heightmap h in Areas)
        {
            Vector3 c = h.transform.position;
            if (Mathf.Abs(point.x - c.x) <= h.m_width / 2f && Mathf.Abs(point.z - c.z) <= h.m_width / 2f) return h.m_biome;
        }
        return Biome.None;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    public HashSet<string> m_globalKeys = new HashSet<string>();

    void Awake() => instance = this;

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
    public void SetGlobalKey(string name) => m_globalKeys.Add(name);
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public bool m_mouseCapture = true;

    void Awake() => instance = this;

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public static class ZInput
{
    /// <summary>Where the host holds the gamepad's left stick.</summary>
    public static Vector2 m_leftStick;

    public static Vector2 GetJoyLeftStick() => m_leftStick;
}

public static class Utils
{
    /// <summary>An instance's name without the "(Clone)" that Instantiate adds.</summary>
    public static string GetPrefabName(GameObject go)
    {
        int cut = go.name.IndexOf('(');
        return (cut < 0 ? go.name : go.name.Substring(0, cut)).Trim();
    }
}
