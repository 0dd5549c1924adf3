using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the stand-in SAT server (ServidorSAT.exe beside the tests, with its Datos) for the
/// tests of the "SAT" collection, and stops it after them.
/// </summary>
public class ServidorDePrueba : IDisposable
{
    private readonly Process servidor;

    public ServidorDePrueba()
    {
        servidor = Process.Start(new ProcessStartInfo("mono", "ServidorSAT.exe 18089") { WorkingDirectory = Comun.Base, UseShellExecute = false, RedirectStandardOutput = true });
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", 18089).Close(); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }

    public void Dispose()
    {
        servidor.Kill();
    }
}

[CollectionDefinition("SAT")]
public class ColeccionSAT : ICollectionFixture<ServidorDePrueba> { }

static class Comun
{
    public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
    public const string RFC = "AAA010101AAA";
    public const string Password = "12345678a";

    public static string Temporal()
    {
        string carpeta = Path.Combine(Path.GetTempPath(), "satws-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(carpeta);
        return carpeta;
    }

    public static string Fiel(string nombre)
    {
        return Path.Combine(Base, "Fiel", nombre);
    }

    public static string Parametros(string bitacora, string fiel, string password, string tipoDeProceso)
    {
        return "RFC_Contribuyente=" + RFC + "#Directorio_Bitacora=" + bitacora + "#RUTA_FIEL_CER=" + Fiel(fiel + ".cer") +
            "#RUTA_FIEL_KEY=" + Fiel(fiel + ".key") + "#FIEL_PASSWORD=" + password + "#TipoDeProceso=" + tipoDeProceso;
    }

    /// <summary>
    /// Copies satws beside a config that points at the stand-in server (the tests' own config) and
    /// runs it with the parameters and standard input closed; returns its folder.
    /// </summary>
    public static string EjecutaSatws(string parametros, string programa = null)
    {
        programa = programa ?? Temporal();
        foreach (string archivo in Directory.GetFiles(Base, "*.dll").Concat(new[] { Path.Combine(Base, "satws.exe") }))
        {
            File.Copy(archivo, Path.Combine(programa, Path.GetFileName(archivo)), true);
        }
        File.Copy(Path.Combine(Base, "Tests.dll.config"), Path.Combine(programa, "satws.exe.config"), true);
        Process satws = Process.Start(new ProcessStartInfo("mono", "satws.exe \"" + parametros + "\"") { WorkingDirectory = programa, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        satws.StandardInput.Close();
        satws.StandardOutput.ReadToEnd();
        Assert.True(satws.WaitForExit(60000));
        return programa;
    }

    /// <summary>
    /// Runs accion on the first modal form (a dialog or a message box) that the code under test
    /// opens on this thread.
    /// </summary>
    public static void Responde(Action<Form> accion)
    {
        System.Windows.Forms.Timer reloj = new System.Windows.Forms.Timer { Interval = 200 };
        reloj.Tick += (s, e) =>
        {
            Form dialogo = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialogo != null) { reloj.Stop(); accion(dialogo); }
        };
        reloj.Start();
    }

    public static IEnumerable<Control> Controles(Control padre)
    {
        return padre.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controles(c)));
    }
}
