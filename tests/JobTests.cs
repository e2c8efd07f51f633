using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using NadoFundo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    const string Arquivo = "BepInEx/config/renrivo.NadoRapido.cfg";

    static void Carregar()
    {
        new Harmony("renrivo.NadoRapido").UnpatchAll("renrivo.NadoRapido");
        typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);
    }

    [Fact]
    public void Job1_AwakeBindsTheSettingsFileAndPatches()
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(Arquivo, "[Nado]\nVelocidadeMax = 9.5\n");
        Carregar();
        string texto = File.ReadAllText(Arquivo);
        foreach (string secao in new[] { "[Geral]", "[Mergulho]", "[Nado]", "[Folego]", "[Agua]" }) Assert.Contains(secao, texto);
        Assert.Equal(11, texto.Split('\n').Count(l => l.Contains(" = ")));
        Assert.Contains("## Nevoa debaixo da agua. 0 desliga.\n# Default value: 0.08\nNevoa = 0.08", texto);
        Assert.Contains("VelocidadeMax = 9.5", texto);
        Assert.Equal(9.5f, Plugin.VelocidadeMax.Value);
        Assert.Equal(3, Harmony.GetAllPatchedMethods().Count());
    }
}
