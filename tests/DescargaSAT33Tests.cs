/*
 * Tests frmMain from DescargaSAT33. The first test checks that the main window shows its texts, a
 * WebBrowser and three buttons wired to their handlers. The second checks that ValidarXml33
 * accepts a CFDI, rejects one lacking Total, and rejects one that does not parse. Both tests arm
 * Comun.Responde before the call that opens a dialog, because that dialog blocks until something
 * closes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using DescargaSAT33;
using Xunit;

public class DescargaSAT33Tests
{
    [Fact]
    public void LaVentanaPrincipalAbreYSusBotonesLlamanASusManejadores()
    {
        frmMain ventana = new frmMain();
        ventana.Show();
        Control[] controles = Comun.Controles(ventana).ToArray();
        foreach (string texto in new[] { "Descarga del SAT", "https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaReceptor.aspx", "Listado de enlaces:" }) Assert.Contains(controles, c => c.Text == texto && c.Visible);
        Assert.Contains(controles, c => c is WebBrowser);
        Button[] botones = controles.OfType<Button>().ToArray();
        // Sorting by text makes the check independent of the order in which the controls were
        // added.
        Assert.Equal(new[] { "1.- Entrar al SAT", "2.- Consultar CFDIs", "3.- Descargar XMLs" }, botones.Select(b => b.Text).OrderBy(t => t));

        // Each button raises its ButtonSpecAny's Click, whose handler is frmMain's; without a browser
        // engine the navigation shows nothing, and the download says that no page is loaded.
        object entrar = typeof(frmMain).GetField("_btnEntrarSAT", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ventana);
        // Reads the Click event's private delegate field by reflection; the method name shows that
        // btnEntrarSAT_Click is subscribed.
        Assert.Equal("btnEntrarSAT_Click", ((Delegate)entrar.GetType().GetField("Click", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(entrar)).Method.Name);
        botones.Single(b => b.Text == "1.- Entrar al SAT").PerformClick();
        Assert.True(ventana.Visible);
        string aviso = null;
        // Armed before the click, because the message box blocks PerformClick until the lambda
        // closes it.
        Comun.Responde(d => { aviso = d.Text; d.Close(); });
        botones.Single(b => b.Text == "3.- Descargar XMLs").PerformClick();
        Assert.Equal("Atención", aviso);
    }

    [Fact]
    public void ValidarXml33AceptaUnCFDIValidoYRechazaUnoSinTotal()
    {
        string valido = Comun.Base + "Datos/emitido-enero.xml", invalido = Comun.Temporal() + "/sin-total.xml";
        XDocument cfdi = XDocument.Load(valido);
        // Removing only Total makes it the sole difference from the valid file.
        cfdi.Root.Attribute("Total").Remove();
        cfdi.Save(invalido);
        bool mensaje = false;
        Comun.Responde(d => { mensaje = true; d.Close(); });

        // For the valid file no dialog may appear, so mensaje must still be false afterwards.
        Assert.True(new frmMain().ValidarXml33(valido) && !mensaje);
        Assert.False(new frmMain().ValidarXml33(invalido));
        Assert.True(mensaje);

        // Nor is a file that does not parse.
        File.WriteAllText(invalido, "<cfdi:Comprobante");
        // Parsing fails on this file, and the dialog it still opens has to be closed or the call
        // would block.
        Comun.Responde(d => d.Close());
        Assert.False(new frmMain().ValidarXml33(invalido));
    }
}
