// Stand-in for Valheim's game code (assembly_valheim): the base game's shelter check, comfort level
// and Resting / Rested effects, as Live Comfort's comments describe them. The world around the
// player is two inputs that the host sets: a roof overhead and the comfort of the nearby pieces.
// Each method that the plug-in patches is kept from inlining, so that the game's own calls reach
// the patch, as they do in the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private readonly SEMan m_seman;

    public Character() => m_seman = new SEMan(this);

    public SEMan GetSEMan() => m_seman;
}

public class Player : Character
{
    public static Player? m_localPlayer;

    // The world, set by the host: what the game's cover test would find, and the comfort of the pieces around.
    public bool m_roofOverhead;
    public int m_nearbyComfort;

    private float m_updateCoverTimer;
    private bool m_underRoof;
    private float m_comfortTimer;
    private int m_comfortLevel;

    /// <summary>One physics frame of the player, called by the host.</summary>
    public void FixedUpdate(float dt)
    {
        UpdateCover(dt);

        m_comfortTimer += dt;
        if (m_comfortTimer > 2f)
        {
            m_comfortTimer = 0f;
            m_comfortLevel = SE_Rested.CalculateComfortLevel(this);
        }

        var seman = GetSEMan();
        if (!InShelter())
            seman.RemoveStatusEffect(SEMan.s_statusEffectResting);
        else if (!seman.HaveStatusEffect(SEMan.s_statusEffectResting))
            seman.AddStatusEffect(new SE_Cozy());

        seman.Update(dt);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCover(float dt)
    {
        m_updateCoverTimer += dt;
        if (m_updateCoverTimer > 1f)
        {
            m_updateCoverTimer = 0f;
            m_underRoof = m_roofOverhead;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool InShelter() => m_underRoof;

    public int GetComfortLevel() => m_comfortLevel;
}

public class SEMan
{
    public static readonly int s_statusEffectResting = "Resting".GetHashCode();
    public static readonly int s_statusEffectRested = "Rested".GetHashCode();

    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new();

    public SEMan(Character character) => m_character = character;

    /// <summary>Adds the effect unless one of the same name is already there.</summary>
    public void AddStatusEffect(StatusEffect statusEffect)
    {
        if (HaveStatusEffect(statusEffect.m_nameHash)) return;
        statusEffect.Setup(m_character);
        m_statusEffects.Add(statusEffect);
    }

    public void RemoveStatusEffect(int nameHash) => m_statusEffects.RemoveAll(se => se.m_nameHash == nameHash);

    public StatusEffect? GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se.m_nameHash == nameHash);

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    public void Update(float dt)
    {
        // An effect added during the loop (Rested, by Resting) is updated from the next frame on.
        foreach (var statusEffect in m_statusEffects.ToArray())
            statusEffect.UpdateStatusEffect(dt);
        m_statusEffects.RemoveAll(se => se.IsDone());
    }
}

public class StatusEffect
{
    public int m_nameHash;
    public Character? m_character;
    public float m_ttl;   // 0 = no end
    protected float m_time;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Setup(Character character) => m_character = character;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void UpdateStatusEffect(float dt) => m_time += dt;

    public bool IsDone() => m_ttl > 0f && m_time > m_ttl;

    public float GetRemaningTime() => m_ttl - m_time;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual string GetIconText()
    {
        if (m_ttl <= 0f) return "";
        var seconds = Mathf.CeilToInt(GetRemaningTime());
        return $"{seconds / 60}:{seconds % 60:00}";
    }
}

/// <summary>Resting: after m_delay seconds in comfort, makes the player Rested.</summary>
public class SE_Cozy : StatusEffect
{
    public float m_delay = 10f;
    private bool m_restedGiven;

    public SE_Cozy() => m_nameHash = SEMan.s_statusEffectResting;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_restedGiven || m_time < m_delay) return;
        m_restedGiven = true;
        m_character!.GetSEMan().AddStatusEffect(new SE_Rested());
    }
}

/// <summary>Rested: its timer is held at a target that grows with the comfort level while the player rests.</summary>
public class SE_Rested : StatusEffect
{
    public float m_baseTTL = 480f;
    public float m_TTLPerComfortLevel = 60f;

    public SE_Rested() => m_nameHash = SEMan.s_statusEffectRested;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Setup(Character character)
    {
        base.Setup(character);
        UpdateTTL();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_character!.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectResting))
            UpdateTTL();
    }

    // Jumps to the target when less remains, otherwise keeps the best value reached.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateTTL()
    {
        var target = m_baseTTL + (((Player)m_character!).GetComfortLevel() - 1) * m_TTLPerComfortLevel;
        if (m_ttl - m_time < target)
        {
            m_ttl = target;
            m_time = 0f;
        }
    }

    public static int CalculateComfortLevel(Player player)
        => 1 + player.m_nearbyComfort + (player.InShelter() ? 1 : 0);
}
