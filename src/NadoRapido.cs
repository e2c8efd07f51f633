/*
 * Changes swimming for the local player through Harmony patches. Swim skill experience is scaled
 * by a setting. Each swim update sets swim speed and stamina drain from the Swim skill level. A
 * LateUpdate postfix tracks a dive depth driven by Ctrl and Space, pushes the player below a
 * recorded surface height, drains stamina and deals damage underwater, and swaps scene fog through
 * reflection. The two swim patches share MergulhoPatch.Profundidade: LateUpdate writes it and the
 * UpdateSwimming postfix reads it to stop vertical drift while diving.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace NadoFundo
{
    [BepInPlugin("renrivo.NadoRapido", "Nado Rapido", "1.0.1")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Master switch that every patch checks before doing anything; when off, the LateUpdate
        /// patch also clears the depth and restores fog.
        /// </summary>
        public static ConfigEntry<bool> Ligado;
        /// <summary>
        /// Gates Ctrl diving and the vertical-velocity reset. Holding Space still pulls the depth
        /// toward the surface without it.
        /// </summary>
        public static ConfigEntry<bool> Mergulho;
        /// <summary>
        /// Min and max are lerped by the skill factor; with defaults, Swim 50 gives 2 + (7 − 2) ×
        /// 0.5 = 4.5.
        /// </summary>
        public static ConfigEntry<float> VelocidadeMin;
        public static ConfigEntry<float> VelocidadeMax;
        /// <summary>
        /// GastoMin and GastoMax feed both the game's own swim drain fields and the underwater
        /// drain lerp in MergulhoPatch.
        /// </summary>
        public static ConfigEntry<float> GastoMin;
        public static ConfigEntry<float> GastoMax;
        /// <summary>
        /// Multiplied by the skill factor, so Swim 0 regains nothing; at 25 the default gives 8 ×
        /// 0.25 = 2 per second.
        /// </summary>
        public static ConfigEntry<float> Regen;
        public static ConfigEntry<float> Exp;
        public static ConfigEntry<float> Dano;
        /// <summary>
        /// Exponential fog density used underwater; zero or less leaves the scene fog untouched.
        /// </summary>
        public static ConfigEntry<float> Nevoa;
        public static ConfigEntry<float> Brilho;

        /// <summary>
        /// Clamps the Swim level to 0..100 and maps it to 0..1, so a level of 150 still yields 1.
        /// </summary>
        public static float FatorNado(Player jogador)
        {
            float nivel = jogador.GetSkillLevel(Skills.SkillType.Swim);
            if (nivel < 0f) nivel = 0f;
            if (nivel > 100f) nivel = 100f;
            return nivel / 100f;
        }

        /// <summary>
        /// Entries are bound before PatchAll, so the static fields are set by the time any patch
        /// reads them.
        /// </summary>
        private void Awake()
        {
            Ligado = Config.Bind("Geral", "Ligado", true, "Liga o mod so neste jogo.");
            Mergulho = Config.Bind("Mergulho", "Ligado", true, "Segura Ctrl e W dentro da agua e olha com o mouse para descer ou subir.");
            VelocidadeMin = Config.Bind("Nado", "VelocidadeMin", 2f, "Velocidade com a habilidade Nado em zero.");
            VelocidadeMax = Config.Bind("Nado", "VelocidadeMax", 7f, "Velocidade com a habilidade Nado em 100. Sobe junto com o nivel.");
            GastoMin = Config.Bind("Folego", "GastoNoInicio", 14f, "Quanto gasta de stamina nadando com pouca habilidade.");
            GastoMax = Config.Bind("Folego", "GastoNoMaximo", 4f, "Quanto gasta de stamina nadando com a habilidade no maximo.");
            Regen = Config.Bind("Folego", "RegenParado", 8f, "Stamina por segundo parado na agua, no nivel maximo de Nado.");
            Exp = Config.Bind("Nado", "Exp", 1f, "Multiplica a experiencia da habilidade Nado. 1 e o normal do jogo.");
            Dano = Config.Bind("Mergulho", "DanoSemFolego", 10f, "Dano por segundo debaixo da agua sem stamina.");
            Nevoa = Config.Bind("Agua", "Nevoa", 0.08f, "Nevoa debaixo da agua. 0 desliga.");
            Brilho = Config.Bind("Agua", "Brilho", 0.45f, "Clareza da agua. 0 fica escuro, 1 fica claro.");
            new Harmony("renrivo.NadoRapido").PatchAll();
        }
    }

    [HarmonyPatch(typeof(Player), "RaiseSkill")]
    public static class ExpPatch
    {
        /// <summary>
        /// Runs before RaiseSkill and rewrites the increment by ref; with Exp at 2, only the local
        /// player's Swim gains double.
        /// </summary>
        private static void Prefix(Player __instance, Skills.SkillType skill, ref float value)
        {
            if (!Plugin.Ligado.Value || __instance != Player.m_localPlayer) return;
            if (skill != Skills.SkillType.Swim) return;
            value = value * Plugin.Exp.Value;
        }
    }

    // Troca a velocidade de forma que o jogo mesmo leve em conta.
    // Assim o gasto de stamina do nado segue junto.
    [HarmonyPatch(typeof(Character), "UpdateSwimming")]
    public static class VelocidadePatch
    {
        /// <summary>
        /// Overwrites the player's swim fields before every swim update, so the game's own movement
        /// and drain logic uses the configured values.
        /// </summary>
        private static void Prefix(Character __instance)
        {
            Player jogador = __instance as Player;
            if (jogador == null || jogador != Player.m_localPlayer || !Plugin.Ligado.Value) return;
            float fator = Plugin.FatorNado(jogador);
            jogador.m_swimSpeed = Mathf.Lerp(Plugin.VelocidadeMin.Value, Plugin.VelocidadeMax.Value, fator);
            jogador.m_swimStaminaDrainMinSkill = Plugin.GastoMin.Value;
            jogador.m_swimStaminaDrainMaxSkill = Plugin.GastoMax.Value;
        }

        // No mergulho a altura fica por conta do MergulhoPatch,
        // entao zera a velocidade vertical.
        private static void Postfix(Character __instance, Rigidbody ___m_body)
        {
            Player jogador = __instance as Player;
            if (jogador == null || jogador != Player.m_localPlayer || !Plugin.Ligado.Value) return;
            if (!Plugin.Mergulho.Value || MergulhoPatch.Profundidade < 0.05f || ___m_body == null) return;
            Vector3 vel = ___m_body.linearVelocity;
            vel.y = 0f;
            ___m_body.linearVelocity = vel;
        }
    }

    // Mergulho e nevoa.
    [HarmonyPatch(typeof(Player), "LateUpdate")]
    public static class MergulhoPatch
    {
        /// <summary>
        /// Depth below the recorded surface height, kept between 0 and 60.
        /// </summary>
        public static float Profundidade;
        /// <summary>
        /// Player height captured while the depth was still at or under 0.05 at the start of a
        /// frame.
        /// </summary>
        static float superficie;
        /// <summary>
        /// True from saving the original fog until restoring it, so the originals are saved only
        /// once and not overwritten by the mod's own fog.
        /// </summary>
        static bool nevoaAtiva;
        // Valores originais do fog, so para devolver quando sair da agua.
        static bool fogLigado;
        static int modo;
        static float densidade;
        static Color cor;

        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;
            // Leaving the water or turning the mod off resets the depth and puts the fog back.
            if (!Plugin.Ligado.Value || !__instance.IsSwimming())
            {
                Profundidade = 0f;
                RestaurarNevoa();
                return;
            }

            // Gasto de stamina conforme o nivel de Nado.
            float fator = Plugin.FatorNado(__instance);
            // Underwater drain per second; with defaults, Swim 50 gives 14 + (4 − 14) × 0.5 = 9.
            float gasto = Mathf.Lerp(Plugin.GastoMin.Value, Plugin.GastoMax.Value, fator);

            bool mergulhando = Tecla(KeyCode.LeftControl) || Tecla(KeyCode.RightControl);
            bool subindo = Tecla(KeyCode.Space);
            float antes = Profundidade;

            // Mergulho: segurando Ctrl, empurrando na direção do olhar.
            if (Plugin.Mergulho.Value && mergulhando)
            {
                Vector3 olhar = __instance.GetLookDir();
                // Looking down has a negative y, so depth grows. For example, y −0.5, speed 4 and
                // a 0.02 s frame add 0.04.
                Profundidade -= olhar.y * __instance.m_swimSpeed * Time.deltaTime;
            }
            // Segurar espaço sobe até a superfície.
            if (subindo) Profundidade = Mathf.MoveTowards(Profundidade, 0f, __instance.m_swimSpeed * 3f * Time.deltaTime);

            if (Profundidade < 0f) Profundidade = 0f;
            if (Profundidade > 60f) Profundidade = 60f;
            // Uses the depth from before this frame's input, so the reference height is only
            // refreshed while the player was still at the surface.
            if (antes <= 0.05f) superficie = __instance.transform.position.y;

            // Desce o jogador abaixo da superficie. O raycast acha o fundo,
            // entao no raso ele para acima do chao.
            if (Profundidade > 0.05f)
            {
                Vector3 pos = __instance.transform.position;
                float alvo = superficie - Profundidade;
                float chao = Chao(pos, superficie, __instance.gameObject.layer);
                // Clamps to the floor and recomputes the depth from it. For example, surface 30,
                // depth 10 and floor 25 give a target of 25 and a depth of 5, so holding Ctrl does
                // not build up depth past the floor.
                if (alvo < chao)
                {
                    alvo = chao;
                    Profundidade = superficie - alvo;
                    if (Profundidade < 0f) Profundidade = 0f;
                }
                pos.y = alvo;
                __instance.transform.position = pos;
            }

            // Between 0.05 and 0.6 the player is pushed down, but there is no drain, damage or fog
            // yet.
            bool debaixo = Profundidade > 0.6f;
            if (debaixo)
            {
                // Debaixo da água gasta stamina; sem stamina toma dano.
                __instance.UseStamina(gasto * Time.deltaTime);
                // Damage starts once stamina is at or below 0.5; health is clamped at zero before
                // SetHealth.
                if (__instance.GetStamina() <= 0.5f && Plugin.Dano.Value > 0f)
                {
                    float vida = __instance.GetHealth() - Plugin.Dano.Value * Time.deltaTime;
                    if (vida < 0f) vida = 0f;
                    __instance.SetHealth(vida);
                }
                AplicarNevoa();
            }
            else
            {
                RestaurarNevoa();
                // Na água mas sem mergulhar: parado recupera stamina conforme o nivel.
                if (__instance.GetVelocity().magnitude < 0.35f && Plugin.Regen.Value > 0f)
                    __instance.AddStamina(Plugin.Regen.Value * fator * Time.deltaTime);
            }
        }

        // Fundo embaixo do ponto, procurado a partir da superficie.
        // A camada do jogador fica fora do raio, para nao achar o proprio corpo.
        private static float Chao(Vector3 pos, float agua, int camada)
        {
            RaycastHit hit;
            // The ray starts 0.3 below the surface height and reaches 120 down. The hit point is
            // raised 0.7 so the body stays above the floor. With no hit, the result is 60 below
            // the surface, which matches the depth cap.
            Vector3 origem = new Vector3(pos.x, agua - 0.3f, pos.z);
            if (Physics.Raycast(origem, Vector3.down, out hit, 120f, Physics.DefaultRaycastLayers & ~(1 << camada))) return hit.point.y + 0.7f;
            return agua - 60f;
        }

        // Input fica em outro assembly. Le por reflection no momento de usar.
        // Se nao achar, fica tudo falso.
        private static bool Tecla(KeyCode tecla)
        {
            // Looks up the type and method on every call without caching; a missing type or method
            // makes every key read as not held.
            System.Type tipo = System.Type.GetType("UnityEngine.Input, UnityEngine.InputLegacyModule");
            if (tipo == null) return false;
            System.Reflection.MethodInfo metodo = tipo.GetMethod("GetKey", new System.Type[] { typeof(KeyCode) });
            if (metodo == null) return false;
            return (bool)metodo.Invoke(null, new object[] { tecla });
        }

        // Nevoa debaixo da agua. Guarda os valores originais na primeira vez.
        private static void AplicarNevoa()
        {
            // Returns before saving anything, so nevoaAtiva stays false and RestaurarNevoa does
            // nothing.
            if (Plugin.Nevoa.Value <= 0f) return;
            if (!nevoaAtiva)
            {
                fogLigado = LerBool("fog");
                modo = LerInt("fogMode");
                densidade = LerFloat("fogDensity");
                cor = LerCor("fogColor");
                nevoaAtiva = true;
            }

            // O brilho escala a cor da nevoa, com um minimo para nao ficar preto.
            float clareza = Plugin.Brilho.Value;
            if (clareza < 0.05f) clareza = 0.05f;
            Escrever("fog", true);
            Escrever("fogMode", FogMode.Exponential);
            Escrever("fogDensity", Plugin.Nevoa.Value);
            // At the default Brilho of 0.45 this is about (0.018, 0.072, 0.126).
            Escrever("fogColor", new Color(0.04f * clareza, 0.16f * clareza, 0.28f * clareza, 1f));
        }

        /// <summary>
        /// Writes back the saved values only if AplicarNevoa saved them, then clears the flag so
        /// the next dive saves fresh ones.
        /// </summary>
        private static void RestaurarNevoa()
        {
            if (!nevoaAtiva) return;
            Escrever("fog", fogLigado);
            Escrever("fogMode", modo);
            Escrever("fogDensity", densidade);
            Escrever("fogColor", cor);
            nevoaAtiva = false;
        }

        // RenderSettings lido por reflection.
        private static System.Type TipoCena()
        {
            return System.Type.GetType("UnityEngine.RenderSettings, UnityEngine.CoreModule");
        }

        /// <summary>
        /// A missing RenderSettings type or property makes the write a silent no-op.
        /// </summary>
        private static void Escrever(string nome, object valor)
        {
            System.Type tipo = TipoCena();
            if (tipo == null) return;
            System.Reflection.PropertyInfo propriedade = tipo.GetProperty(nome);
            if (propriedade == null) return;
            // The saved mode is an int, so it is converted to the property's enum type before
            // SetValue.
            if (nome == "fogMode") valor = System.Enum.ToObject(propriedade.PropertyType, valor);
            propriedade.SetValue(null, valor, null);
        }

        private static bool LerBool(string nome)
        {
            object valor = Ler(nome);
            // A null or non-bool value reads as false.
            return valor is bool && (bool)valor;
        }

        private static int LerInt(string nome)
        {
            object valor = Ler(nome);
            // A missing property falls back to the mode that AplicarNevoa writes.
            return valor == null ? (int)FogMode.Exponential : System.Convert.ToInt32(valor);
        }

        private static float LerFloat(string nome)
        {
            object valor = Ler(nome);
            // A missing property reads as zero density.
            return valor == null ? 0f : System.Convert.ToSingle(valor);
        }

        private static Color LerCor(string nome)
        {
            object valor = Ler(nome);
            // A non-Color value falls back to gray.
            return valor is Color ? (Color)valor : Color.gray;
        }

        /// <summary>
        /// Reads a static property by passing a null instance; returns null when the type or
        /// property is missing.
        /// </summary>
        private static object Ler(string nome)
        {
            System.Type tipo = TipoCena();
            if (tipo == null) return null;
            System.Reflection.PropertyInfo propriedade = tipo.GetProperty(nome);
            if (propriedade == null) return null;
            return propriedade.GetValue(null, null);
        }
    }
}
