using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ComponentFactory.Krypton.Toolkit;
using DescargaSAT33;
using Xunit;

public class DescargaSAT33Tests
{
    [Fact]
    public void LaVentanaPrincipalAbreYSusBotonesLlamanASusManejadores()
    {
        using (frmMain ventana = new frmMain())
        {
            ventana.Show();
            Application.DoEvents();
            Control[] controles = Comun.Controles(ventana).ToArray();
            Assert.Contains(controles, c => c is Label && c.Text == "Descarga del SAT" && c.Visible);
            Assert.Contains(controles, c => c.Text == "https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaReceptor.aspx");
            Assert.Contains(controles, c => c is WebBrowser);
            Assert.Contains(controles, c => c is Label && c.Text == "Listado de enlaces:");
            Assert.Contains(controles, c => c is ListBox);
            Button[] botones = controles.OfType<Button>().Where(b => b.Visible).ToArray();
            Assert.Equal(new[] { "1.- Entrar al SAT", "2.- Consultar CFDIs", "3.- Descargar XMLs" }, botones.Select(b => b.Text).OrderBy(t => t));

            // "1.- Entrar al SAT" raises its ButtonSpecAny's Click, whose handler is frmMain's; the
            // browser has no engine here, so the navigation shows nothing and the program goes on.
            ButtonSpecAny entrar = (ButtonSpecAny)typeof(frmMain).GetField("_btnEntrarSAT", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ventana);
            Delegate manejadores = (Delegate)typeof(ButtonSpecAny).GetField("Click", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(entrar);
            Assert.Contains(manejadores.GetInvocationList(), d => d.Method.Name == "btnEntrarSAT_Click");
            bool pulsado = false;
            entrar.Click += (s, e) => pulsado = true;
            botones.Single(b => b.Text == "1.- Entrar al SAT").PerformClick();
            Application.DoEvents();
            Assert.True(pulsado && ventana.Visible);

            // "3.- Descargar XMLs" reaches btnDescargar_Click, which needs the loaded page of a
            // Windows browser engine.
            Exception ex = Record.Exception(() => botones.Single(b => b.Text == "3.- Descargar XMLs").PerformClick());
            Assert.Contains("btnDescargar_Click", ex.StackTrace);
        }
    }

    [Fact]
    public void ValidarXml33AceptaUnCFDIValidoYRechazaUnoSinTotal()
    {
        using (frmMain ventana = new frmMain())
        {
            bool mensaje = false;
            Comun.Responde(d => { mensaje = true; d.Close(); });
            Assert.True(ventana.ValidarXml33(Path.Combine(Comun.Base, "Datos", "emitido-enero.xml")));
            Assert.False(mensaje);

            XDocument cfdi = XDocument.Load(Path.Combine(Comun.Base, "Datos", "emitido-enero.xml"));
            cfdi.Root.Attribute("Total").Remove();
            string invalido = Path.Combine(Comun.Temporal(), "sin-total.xml");
            cfdi.Save(invalido);
            Assert.False(ventana.ValidarXml33(invalido));
            Assert.True(mensaje);
        }
    }
}
