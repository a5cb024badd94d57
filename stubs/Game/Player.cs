// Stand-in for the game's Character, Player, PlayerController, Skills and Inventory: health,
// stamina, skill levels with the XP raised on them, an inventory of item counts, and the messages
// shown to the player.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 100f;

    public bool IsDead() => m_health <= 0f;
}

public class Player : Character
{
    public static Player m_localPlayer;

    public float m_stamina = 100f;
    public Skills m_skills = new Skills();
    public Inventory m_inventory = new Inventory();
    public List<string> m_messages = new List<string>();

    public Inventory GetInventory() => m_inventory;
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);
    public bool HaveStamina(float amount = 0f) => m_stamina > amount;
    public float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public void Message(string msg) => m_messages.Add(msg);

    // No menu or chat is ever open here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => true;
}

public class PlayerController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput(bool look = false) => true;
}

public class Skills
{
    public enum SkillType { None = 0, Fishing = 104 }

    /// <summary>Levels 0 to 100.</summary>
    public Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();
    /// <summary>XP raised on each skill.</summary>
    public Dictionary<SkillType, float> m_raised = new Dictionary<SkillType, float>();

    public float GetSkillFactor(SkillType skill) => m_levels.TryGetValue(skill, out float level) ? Mathf.Clamp01(level / 100f) : 0f;

    public void RaiseSkill(SkillType skill, float value)
    {
        m_raised.TryGetValue(skill, out float xp);
        m_raised[skill] = xp + value;
    }
}

public class Inventory
{
    readonly Dictionary<string, int> m_items = new Dictionary<string, int>();

    public void AddItem(string name, int amount) => m_items[name] = CountItems(name) + amount;
    public int CountItems(string name) => m_items.TryGetValue(name, out int n) ? n : 0;

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true) =>
        m_items[name] = Mathf.Max(0, CountItems(name) - amount);
}
