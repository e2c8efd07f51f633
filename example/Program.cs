// The start: plays the BepInEx loader and the host game, so that the plugin runs from a terminal.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using NadoFundo;
using UnityEngine;

public static class Program
{
    static void Main(string[] args)
    {
        Player jogador = Carregar(Numero(args[0]), Numero(args[1]));
        string linha;
        while ((linha = Console.ReadLine()) != null)
            if (linha.Trim() != "") Console.WriteLine(Passo(jogador, linha));
    }

    // As the loader: creates the plugin and calls its Awake. As the game: one local player in water
    // at height 0, on its own layer, with the ground that far below.
    public static Player Carregar(float nivel, float fundo)
    {
        typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);
        Physics.groundHeights.Clear();
        Physics.groundHeights.Add(-fundo);
        Player.m_localPlayer = new Player { m_swimming = true, gameObject = { layer = 9 } };
        Physics.bodies.Clear();
        Physics.bodies.Add(Player.m_localPlayer);
        Player.m_localPlayer.m_skillLevels[Skills.SkillType.Swim] = nivel;
        return Player.m_localPlayer;
    }

    // One input line: "<seconds> <keys> <look y>", "out" or "exp <value>".
    public static string Passo(Player jogador, string linha)
    {
        string[] partes = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        jogador.m_swimming = partes[0] != "out";
        if (partes[0] == "out") Quadro(jogador);
        else if (partes[0] == "exp") jogador.RaiseSkill(Skills.SkillType.Swim, Numero(partes[1]));
        else
        {
            string[] teclas = partes[1].Split(',');
            Input.heldKeys.Clear();
            if (teclas.Contains("ctrl")) Input.heldKeys.Add(KeyCode.LeftControl);
            if (teclas.Contains("space")) Input.heldKeys.Add(KeyCode.Space);
            jogador.m_moveDir = new Vector3(0f, 0f, teclas.Contains("w") ? 1f : 0f);
            float y = Numero(partes[2]);
            jogador.m_lookDir = new Vector3(0f, y, (float)Math.Sqrt(1f - y * y));
            Time.deltaTime = 0.02f;
            for (int i = (int)Math.Round(Numero(partes[0]) * 50); i > 0; i--) Quadro(jogador);
        }
        Vector3 v = jogador.GetVelocity();
        Color c = RenderSettings.fogColor;
        jogador.m_skillExperience.TryGetValue(Skills.SkillType.Swim, out float exp);
        return FormattableString.Invariant($"{linha}: height {jogador.transform.position.y:0.00} depth {MergulhoPatch.Profundidade:0.00} velocity ({v.x:0.00}, {v.y:0.00}, {v.z:0.00}) swimSpeed {jogador.m_swimSpeed:0.00} stamina {jogador.GetStamina():0.0} health {jogador.GetHealth():0.0} swimExp {exp:0.0} fog {RenderSettings.fog} {RenderSettings.fogMode} {RenderSettings.fogDensity:0.000} ({c.r:0.000}, {c.g:0.000}, {c.b:0.000})");
    }

    // One frame, as the engine runs it.
    public static void Quadro(Player jogador)
    {
        typeof(Character).GetMethod("FixedUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jogador, null);
        typeof(Player).GetMethod("LateUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jogador, null);
    }

    static float Numero(string texto) => float.Parse(texto, CultureInfo.InvariantCulture);
}
