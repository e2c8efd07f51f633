// Stand-in for the host game: its skills, characters and player, as the plugin patches and calls them,
// with the fields that whoever plays the host sets. Not the game: no world, no input, no saving.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Skills
{
    public enum SkillType { None, Run, Swim }
}

public class Character : MonoBehaviour
{
    public float m_swimSpeed = 2f;
    public float m_swimStaminaDrainMinSkill = 5f;
    public float m_swimStaminaDrainMaxSkill = 2f;
    protected Rigidbody m_body = new Rigidbody();

    // Set by the host: in water or not, where it swims to, where it looks, the water's surface height.
    public bool m_swimming;
    public Vector3 m_moveDir;
    public Vector3 m_lookDir = new Vector3(0f, 0f, 1f);
    public float m_waterLevel;
    public float m_maxStamina = 100f;
    public float m_stamina = 100f;
    public float m_health = 100f;

    public bool IsSwimming() => m_swimming;
    public Vector3 GetLookDir() => m_lookDir;
    public Vector3 GetVelocity() => m_body.linearVelocity;
    public float GetStamina() => m_stamina;
    public void UseStamina(float value) => m_stamina = System.Math.Max(0f, m_stamina - value);
    public void AddStamina(float value) => m_stamina = System.Math.Min(m_maxStamina, m_stamina + value);
    public float GetHealth() => m_health;
    public void SetHealth(float health) => m_health = health;
    public virtual float GetSkillLevel(Skills.SkillType skill) => 0f;

    void FixedUpdate()
    {
        if (IsSwimming()) UpdateSwimming();
        transform.position = transform.position + m_body.linearVelocity * Time.deltaTime;
    }

    // Not inlined, so that a patch on it is always run.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateSwimming()
    {
        Vector3 velocity = m_moveDir * m_swimSpeed;
        // The water keeps a swimmer afloat: the vertical speed pulls it back to the surface.
        velocity.y = (m_waterLevel - transform.position.y) * 5f;
        m_body.linearVelocity = velocity;
        if (m_moveDir.magnitude > 0f)
            UseStamina(Mathf.Lerp(m_swimStaminaDrainMinSkill, m_swimStaminaDrainMaxSkill, GetSkillLevel(Skills.SkillType.Swim) / 100f) * Time.deltaTime);
    }
}

public class Player : Character
{
    public static Player m_localPlayer;
    // Set by the host.
    public Dictionary<Skills.SkillType, float> m_skillLevels = new Dictionary<Skills.SkillType, float>();
    public Dictionary<Skills.SkillType, float> m_skillExperience = new Dictionary<Skills.SkillType, float>();

    public override float GetSkillLevel(Skills.SkillType skill) => m_skillLevels.TryGetValue(skill, out float level) ? level : 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        m_skillExperience.TryGetValue(skill, out float experience);
        m_skillExperience[skill] = experience + value;
    }

    void LateUpdate() { }
}
