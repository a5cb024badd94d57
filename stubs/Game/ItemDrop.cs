// Stand-in for the game's ItemDrop and ObjectDB: an item in the world with its quality, stack and
// icon, and the world's table of item prefabs by name.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_quality = 1;
        public SharedData m_shared = new SharedData();

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
    }

    [Serializable]
    public class SharedData
    {
        public int m_maxQuality = 1;
        public Sprite[] m_icons = new Sprite[0];
    }

    public ItemData m_itemData = new ItemData();

    public void SetQuality(int quality) => m_itemData.m_quality = quality;
    public void SetStack(int stack) => m_itemData.m_stack = stack;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    void Awake() => instance = this;

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(p => p != null && p.name == name);
}
