/*
 * Runs the plugin through Program's simulated frames and checks its effect on a Player: speed and
 * stamina drain by swim level, multiplied swim experience, diving with ctrl, air and health under
 * water, rest regain and underwater fog. Bound settings, Harmony patches,
 * MergulhoPatch.Profundidade and RenderSettings are static, so every test starts through Novo and
 * the assembly turns off parallel runs. Tests also change Plugin settings directly, and only the
 * next Novo resets them.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using NadoFundo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plugin as the start joins it: loaded by Program.Carregar, driven by Program.Passo.
public class JobTests
{
    /// <summary>
    /// Same path the stub BaseUnityPlugin builds from the plugin's GUID, relative to the working
    /// directory, so text written here is what the plugin's ConfigFile reads.
    /// </summary>
    const string Arquivo = "BepInEx/config/renrivo.NadoRapido.cfg";

    /// <summary>
    /// cfg is the whole settings file, so an empty string leaves every setting at its default; it
    /// is written before Carregar because the stub ConfigFile reads the file only when built.
    /// </summary>
    static Player Novo(float nivel, float fundo, string cfg = "")
    {
        // Drops the previous load's patches so Carregar patches afresh and Job1 counts exactly
        // three patched methods.
        new Harmony("renrivo.NadoRapido").UnpatchAll("renrivo.NadoRapido");
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(Arquivo, cfg);
        Player jogador = Program.Carregar(nivel, fundo);
        // Leaves the previous test's dive, then sets the scene's own fog.
        Program.Passo(jogador, "out");
        RenderSettings.fog = false;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogDensity = 0.01f;
        RenderSettings.fogColor = Color.gray;
        return jogador;
    }

    /// <summary>
    /// Passes only if the plugin restored the fog Novo set, or never touched it.
    /// </summary>
    static void NevoaDaCena()
    {
        Assert.False(RenderSettings.fog);
        Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
        Assert.Equal(0.01f, RenderSettings.fogDensity);
        Assert.Equal(Color.gray, RenderSettings.fogColor);
    }

    /// <summary>
    /// Underwater fog colour is 0.04, 0.16, 0.28 scaled by brilho with alpha 1; Job8 sees the
    /// default 0.45, and a Brilho of 0 is raised to 0.05.
    /// </summary>
    static void Cor(float brilho)
    {
        Color cor = RenderSettings.fogColor;
        Assert.Equal(new[] { 0.04f * brilho, 0.16f * brilho, 0.28f * brilho, 1f }, new[] { cor.r, cor.g, cor.b, cor.a });
    }

    [Fact]
    public void Job1_LoadBindsTheSettingsFileAndPatches()
    {
        // Only VelocidadeMax is written by hand, yet the file comes back with eleven settings in
        // five sections, and 9.5 shows the user's value was read before the rewrite.
        Novo(40, 5, "[Nado]\nVelocidadeMax = 9.5\n");
        string texto = File.ReadAllText(Arquivo);
        foreach (string secao in new[] { "[Geral]", "[Mergulho]", "[Nado]", "[Folego]", "[Agua]" }) Assert.Contains(secao, texto);
        Assert.Equal(11, texto.Split('\n').Count(l => l.Contains(" = ")));
        Assert.Contains("## Nevoa debaixo da agua. 0 desliga.\n# Default value: 0.08\nNevoa = 0.08", texto);
        Assert.Equal(9.5f, Plugin.VelocidadeMax.Value);
        Assert.Equal(3, Harmony.GetAllPatchedMethods().Count());
    }

    [Fact]
    public void Job2_SwitchedOffLeavesTheGameAsItIs()
    {
        // With Ligado false, ctrl leaves y at 0, stamina stays 50 and Exp = 2 does not double
        // experience.
        Player j = Novo(40, 5, "[Geral]\nLigado = false\n[Nado]\nExp = 2\n");
        j.m_stamina = 50f;
        Program.Passo(j, "1 ctrl -1");
        Program.Passo(j, "exp 10");
        Assert.Equal(2f, j.m_swimSpeed);
        Assert.Equal(5f, j.m_swimStaminaDrainMinSkill);
        Assert.Equal(0f, j.transform.position.y);
        Assert.Equal(50f, j.GetStamina());
        Assert.Equal(10f, j.m_skillExperience[Skills.SkillType.Swim]);
        NevoaDaCena();
    }

    [Fact]
    public void Job3_SpeedAndSwimDrainFollowTheSkill()
    {
        Player j = Novo(40, 5);
        Program.Passo(j, "1 w 0");
        Assert.Equal(4f, j.m_swimSpeed, 4);
        Assert.Equal(4f, j.GetVelocity().z, 4);
        Assert.Equal(new[] { 14f, 4f }, new[] { j.m_swimStaminaDrainMinSkill, j.m_swimStaminaDrainMaxSkill });
        Assert.Equal(90f, j.GetStamina(), 3);
    }

    [Fact]
    public void Job4_SwimExperienceIsMultiplied()
    {
        Player j = Novo(40, 5, "[Nado]\nExp = 2\n");
        Program.Passo(j, "exp 5");
        Assert.Equal(10f, j.m_skillExperience[Skills.SkillType.Swim]);
    }

    [Fact]
    public void Job5_CtrlDivesAlongTheLookDownToTheFloor()
    {
        // Depth reads as minus y here because the water level is 0; a further second stops at 4.3,
        // not the 10.5 that the first half second's rate would give.
        Player j = Novo(100, 5);
        Program.Passo(j, "0.5 ctrl -1");
        Assert.Equal(3.5f, MergulhoPatch.Profundidade, 3);
        Assert.Equal(-3.5f, j.transform.position.y, 3);
        Assert.Equal(0f, j.GetVelocity().y);
        Program.Passo(j, "1 ctrl -1");
        Assert.Equal(4.3f, MergulhoPatch.Profundidade, 3);
        Assert.Equal(-4.3f, j.transform.position.y, 3);
    }

    [Fact]
    public void Job6_UnderWaterStaminaIsSpentThenHealth()
    {
        // Under water a second costs 9 stamina and no health; a second begun with 0.5 stamina
        // costs 10 health.
        Player j = Novo(50, 100);
        Program.Passo(j, "1 ctrl -1");
        float antes = j.GetStamina();
        Program.Passo(j, "1 - 0");
        Assert.Equal(antes - 9f, j.GetStamina(), 3);
        Assert.Equal(100f, j.GetHealth());
        j.m_stamina = 0.5f;
        Program.Passo(j, "1 - 0");
        Assert.Equal(90f, j.GetHealth(), 3);
    }

    [Fact]
    public void Job7_RestingInWaterBringsStaminaBack()
    {
        // Level 50 regains 4 a second at rest, and level 150 regains 8, so the rate follows the
        // level capped at 100.
        Player j = Novo(50, 5);
        j.m_stamina = 50f;
        Program.Passo(j, "1 - 0");
        Assert.Equal(54f, j.GetStamina(), 3);
    }

    [Fact]
    public void Job8_FogUnderWaterUntilSurfacing()
    {
        Player j = Novo(100, 5);
        Program.Passo(j, "0.5 ctrl -1");
        Assert.True(RenderSettings.fog);
        Assert.Equal(FogMode.Exponential, RenderSettings.fogMode);
        Assert.Equal(0.08f, RenderSettings.fogDensity);
        Cor(0.45f);
        Program.Passo(j, "1 space 0");
        NevoaDaCena();
    }

    [Fact]
    public void Factor_ClampsTheSwimLevelTo0And100()
    {
        Player j = Novo(-10, 5);
        j.m_stamina = 50f;
        Program.Passo(j, "1 - 0");
        Assert.Equal(50f, j.GetStamina());
        j.m_skillLevels[Skills.SkillType.Swim] = 150f;
        Program.Passo(j, "1 - 0");
        Assert.Equal(58f, j.GetStamina(), 3);
    }

    [Fact]
    public void OtherPlayersAndSkills_KeepTheGameValues()
    {
        Player j = Novo(40, 5, "[Nado]\nExp = 2\n");
        // outro was made outside Carregar, so it keeps speed 2 and unscaled experience even at
        // level 100.
        Player outro = new Player { m_swimming = true };
        outro.m_skillLevels[Skills.SkillType.Swim] = 100f;
        Program.Quadro(outro);
        outro.RaiseSkill(Skills.SkillType.Swim, 5f);
        j.RaiseSkill(Skills.SkillType.Run, 5f);
        Assert.Equal(2f, outro.m_swimSpeed);
        Assert.Equal(5f, outro.m_skillExperience[Skills.SkillType.Swim]);
        Assert.Equal(5f, j.m_skillExperience[Skills.SkillType.Run]);
    }

    [Fact]
    public void Diving_Stops60BelowWhereItBegan_SpaceRises_OutOfWaterResets_SwitchOff()
    {
        Player j = Novo(100, 5);
        // With no ground heights nothing stops the dive, so it halts 60 below the water level of
        // 10, at y -50; 0.1 s of space then rises 2.1.
        Physics.groundHeights.Clear();
        j.m_waterLevel = 10f;
        j.transform.position.y = 10f;
        Program.Passo(j, "9 ctrl -1");
        Assert.Equal(60f, MergulhoPatch.Profundidade);
        Assert.Equal(-50f, j.transform.position.y, 3);
        Program.Passo(j, "0.1 space 0");
        Assert.Equal(57.9f, MergulhoPatch.Profundidade, 3);
        Program.Passo(j, "out");
        Assert.Equal(0f, MergulhoPatch.Profundidade);
        Plugin.Mergulho.Value = false;
        Program.Passo(j, "1 ctrl -1");
        Assert.Equal(0f, MergulhoPatch.Profundidade);
    }

    [Fact]
    public void StaminaAndHealth_OnlyUnderWater_HealthNotBelow0_DamageOff_NoRegenMoving()
    {
        Player j = Novo(100, 5);
        // A 0.08 s dive does not count as under water: zero stamina costs no health and one second
        // regains 8.
        Program.Passo(j, "0.08 ctrl -1");
        j.m_stamina = 0f;
        Program.Passo(j, "1 - 0");
        Assert.Equal(100f, j.GetHealth());
        Assert.Equal(8f, j.GetStamina(), 3);
        Program.Passo(j, "0.5 ctrl -1");
        j.m_stamina = 0f;
        j.m_health = 1f;
        Program.Passo(j, "1 - 0");
        // Health stops at 0 instead of going negative.
        Assert.Equal(0f, j.GetHealth());
        j.m_health = 100f;
        Plugin.Dano.Value = 0f;
        Program.Passo(j, "1 - 0");
        Assert.Equal(100f, j.GetHealth());
        Program.Passo(j, "1 space 0");
        j.m_stamina = 50f;
        Program.Passo(j, "1 w 0");
        // Swimming forward regains nothing, so stamina drops 4.
        Assert.Equal(46f, j.GetStamina(), 3);
    }

    [Fact]
    public void Fog_BackOutOfWater_BrilhoAtLeast005_Nevoa0LeavesIt()
    {
        Player j = Novo(100, 5);
        Program.Passo(j, "0.5 ctrl -1");
        Program.Passo(j, "out");
        NevoaDaCena();
        Plugin.Brilho.Value = 0f;
        Program.Passo(j, "0.5 ctrl -1");
        Cor(0.05f);
        Program.Passo(j, "1 space 0");
        Plugin.Nevoa.Value = 0f;
        Program.Passo(j, "0.5 ctrl -1");
        NevoaDaCena();
    }
}
