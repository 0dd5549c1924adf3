/*
 * Shared helpers for the test suite. A collection fixture starts ServidorSAT.exe under mono on
 * port 18089 before the "SAT" tests run and kills it when they finish. The static Comun class
 * builds the '#'-separated parameter string, makes fresh temporary directories, runs satws.exe
 * from a copied folder, answers modal dialogs and walks control trees. Test parallelization is
 * turned off for the whole assembly, so the single server port and Application.OpenForms are never
 * used by two tests at once.
 */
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

// Runs the stand-in SAT server beside the tests for the "SAT" collection.
public class ServidorDePrueba : IDisposable
{
    private readonly Process servidor = Process.Start(new ProcessStartInfo("mono", "ServidorSAT.exe 18089") { WorkingDirectory = Comun.Base, UseShellExecute = false });

    public ServidorDePrueba()
    {
        // Polls every 100 ms until a TCP connection succeeds, which means the server is listening.
        // If the process exits first, the loop ends and the constructor returns anyway.
        while (!servidor.HasExited) try { new TcpClient("127.0.0.1", 18089).Close(); return; } catch (SocketException) { Thread.Sleep(100); }
    }

    public void Dispose()
    {
        servidor.Kill();
        // Waiting after Kill ensures the process is gone before Dispose returns.
        servidor.WaitForExit();
    }
}

[CollectionDefinition("SAT")]
public class ColeccionSAT : ICollectionFixture<ServidorDePrueba> { }

static class Comun
{
    /// <summary>
    /// Trimming and then appending leaves exactly one trailing '/', so "/x/bin//" becomes
    /// "/x/bin/".
    /// </summary>
    public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
    public const string RFC = "AAA010101AAA";

    public static string Temporal()
    {
        // The "N" format names the directory with 32 hex digits and no dashes, so each call gets
        // its own new empty directory. Nothing deletes these directories.
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    }

    public static string Parametros(string bitacora, string password, string tipoDeProceso, string fiel = RFC)
    {
        // fiel chooses the .cer/.key pair under Base + "Fiel/", while RFC_Contribuyente stays RFC.
        // Values are not escaped, so a '#' inside a value would split it into another field.
        return "RFC_Contribuyente=" + RFC + "#Directorio_Bitacora=" + bitacora + "#RUTA_FIEL_CER=" + Base + "Fiel/" + fiel + ".cer#RUTA_FIEL_KEY=" + Base + "Fiel/" + fiel +
            ".key#FIEL_PASSWORD=" + password + "#TipoDeProceso=" + tipoDeProceso;
    }

    // Runs a copy of satws, with the tests' config (the stand-in's), in programa; standard input closed.
    public static string EjecutaSatws(string parametros, string programa)
    {
        foreach (string archivo in Directory.GetFiles(Base, "*.dll").Append(Base + "satws.exe")) File.Copy(archivo, Path.Combine(programa, Path.GetFileName(archivo)), true);
        // Overwrites any satws.exe.config with the tests' config so the copied program reads it.
        File.Copy(Base + "Tests.dll.config", Path.Combine(programa, "satws.exe.config"), true);
        Process satws = Process.Start(new ProcessStartInfo("mono", "satws.exe \"" + parametros + "\"") { WorkingDirectory = programa, UseShellExecute = false, RedirectStandardInput = true });
        // Closing standard input means any read by satws gets end of input instead of waiting.
        satws.StandardInput.Close();
        // The test fails if satws has not exited within 60 s.
        Assert.True(satws.WaitForExit(60000));
        return programa;
    }

    // Runs accion on the first modal form (dialog or message box) that the code under test opens.
    public static void Responde(Action<Form> accion)
    {
        System.Windows.Forms.Timer reloj = new System.Windows.Forms.Timer { Interval = 200 };
        reloj.Tick += (s, e) =>
        {
            Form dialogo = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            // Stopping before accion runs ensures it acts on one dialog only.
            if (dialogo != null) { reloj.Stop(); accion(dialogo); }
        };
        reloj.Start();
    }

    public static IEnumerable<Control> Controles(Control padre)
    {
        // Pre-order depth-first: each control comes before its own descendants.
        return padre.Controls.Cast<Control>().SelectMany(c => Controles(c).Prepend(c));
    }
}
