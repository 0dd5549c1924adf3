/*
 * A Windows Forms window embeds a WebBrowser on the SAT CFDI portal and saves the user's CFDI XML
 * files to disk. The user first opens the receiver query page in wbSAT and runs the query there.
 * The download button then reads each "BtnDescarga" element on that page, turns it into a
 * RecuperaCfdi.aspx link, and lists the links in lst. It fetches each link with a WebClient that
 * sends the browser's own cookies, which GetGlobalCookies reads through WinINet, so the results
 * page must still be loaded under a live session. ValidarXml33 and OnValidationError share the
 * bValidacionXml flag to check a file against two XSD files stored next to the executable. Control
 * properties reattach their event handlers whenever a control is assigned.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DescargaSAT33
{
    /// <summary>
    /// The form is built on a ribbon form, and all of its controls are created and laid out by
    /// InitializeComponent.
    /// </summary>
    [DesignerGenerated()]
    public class frmMain : DevComponents.DotNetBar.Office2007RibbonForm
    {
        /// <summary>
        /// This flag is shared by ValidarXml33 and OnValidationError. A value of true means no
        /// schema error has been reported since the last reset, and false means the validation
        /// callback has fired.
        /// </summary>
        private bool bValidacionXml;

        /// <summary>
        /// Passed as dwFlags so that WinINet also returns HttpOnly cookies. GetGlobalCookies reuses
        /// the same number, 8192, as the starting character capacity of its buffer.
        /// </summary>
        private const int INTERNET_COOKIE_HTTPONLY = 8192;

        /// <summary>
        /// Dispose disposes this container only when it is not null.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Every field marked this way backs a property of the same name. The setters of the wbSAT,
        /// hdrTop, btnEntrarSAT and btnDescargar properties move event handlers from the old
        /// control to the new one.
        /// </summary>
        [AccessedThroughProperty("rbn")]
        private DevComponents.DotNetBar.RibbonControl _rbn;

        [AccessedThroughProperty("office2007StartButton1")]
        private DevComponents.DotNetBar.Office2007StartButton _office2007StartButton1;

        [AccessedThroughProperty("stbPie")]
        private StatusStrip _stbPie;

        [AccessedThroughProperty("pnlTip")]
        private ComponentFactory.Krypton.Toolkit.KryptonPanel _pnlTip;

        [AccessedThroughProperty("grpDescripcion")]
        private ComponentFactory.Krypton.Toolkit.KryptonGroup _grpDescripcion;

        [AccessedThroughProperty("wbSAT")]
        private WebBrowser _wbSAT;

        [AccessedThroughProperty("hdrBottom")]
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup _hdrBottom;

        [AccessedThroughProperty("btnspeDwn")]
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup _btnspeDwn;

        [AccessedThroughProperty("txtListaDatosLigados")]
        private ComponentFactory.Krypton.Toolkit.KryptonLabel _txtListaDatosLigados;

        [AccessedThroughProperty("lst")]
        private ListBox _lst;

        [AccessedThroughProperty("hdrTop")]
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup _hdrTop;

        [AccessedThroughProperty("btnspeUp")]
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup _btnspeUp;

        [AccessedThroughProperty("txtWww")]
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _txtWww;

        [AccessedThroughProperty("btnEntrarSAT")]
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny _btnEntrarSAT;

        [AccessedThroughProperty("KryptonLabel2")]
        private ComponentFactory.Krypton.Toolkit.KryptonLabel _KryptonLabel2;

        [AccessedThroughProperty("btnConsultar")]
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny _btnConsultar;

        [AccessedThroughProperty("btnDescargar")]
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny _btnDescargar;

        [DebuggerNonUserCode()]
        public frmMain()
        {
            // The flag is set before InitializeComponent so that the first validation starts in
            // the no-error state.
            bValidacionXml = true;
            // InitializeComponent assigns each control through its property, and the property
            // setters attach the Click, Paint and DocumentCompleted handlers at that point.
            InitializeComponent();
        }

        /// <summary>
        /// Collects the recovery links for every download button on the current results page, shows
        /// them in lst, then saves each one as XML into a folder the user picks. It is wired to
        /// btnDescargar ("3.- Descargar XMLs").
        /// </summary>
        private void btnDescargar_Click(object sender, EventArgs e)
        {
            // Forms[0] needs a loaded page with at least one form; without one there is nothing to
            // download. The matches come from the name attribute and are filtered by id below.
            if (wbSAT.Document == null || wbSAT.Document.Forms.Count == 0)
            {
                MessageBox.Show("Consulte primero sus CFDIs en el portal del SAT", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            HtmlElementCollection htmlElementCollection = wbSAT.Document.Forms[0].Document.All.GetElementsByName("BtnDescarga");
            // The dialog result is never checked. A cancelled dialog leaves SelectedPath empty,
            // and the Trim test below sends that case to the "Carpeta destino no seleccionada"
            // message.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            // The list is cleared before the dialog opens, so it is also left empty when no folder
            // is chosen.
            lst.Items.Clear();
            folderBrowserDialog.Description = "Carpeta de comprobantes";
            folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.ShowDialog(this);
            string selectedPath = folderBrowserDialog.SelectedPath;
            if (selectedPath.Trim() != "")
            {
                foreach (HtmlElement item in htmlElementCollection)
                {
                    string attribute = item.GetAttribute("id");
                    if (attribute != "BtnDescarga")
                    {
                        continue;
                    }
                    // All double quotes are removed, using a start of 1 and a count of -1, so that
                    // the unquoted markers below can match inside the raw onclick markup.
                    attribute = Strings.Replace(item.OuterHtml, "\"", "", 1, -1, Microsoft.VisualBasic.CompareMethod.Binary);
                    // CompareMethod.Binary makes both searches case-sensitive, so the markers must
                    // match exactly.
                    int posDatos = Strings.InStr(attribute, "?Datos=", Microsoft.VisualBasic.CompareMethod.Binary);
                    int posRecuperacion = Strings.InStr(attribute, "','Recuperacion')", Microsoft.VisualBasic.CompareMethod.Binary);
                    // InStr returns 1-based positions, but Substring takes a 0-based start. Using
                    // posDatos as the start therefore skips the '?' and begins at "Datos=". The
                    // length posRecuperacion - posDatos - 1 stops just before the
                    // "','Recuperacion')" marker. Example: "?Datos=" at InStr 11 gives 0-based
                    // start 11 ('D'). With the marker at InStr 30, the length is 30 - 11 - 1 = 18,
                    // which covers 0-based indexes 11 to 28.
                    // If either marker is absent, InStr returns 0, and Substring throws
                    // ArgumentOutOfRangeException.
                    attribute = attribute.Substring(posDatos, checked(posRecuperacion - posDatos - 1));
                    // The extracted "Datos=..." fragment becomes the query string of the recovery
                    // page, and the finished link is shown in lst, which serves as the download
                    // queue.
                    attribute = "https://portalcfdi.facturaelectronica.sat.gob.mx/RecuperaCfdi.aspx?" + attribute;
                    lst.Items.Add(attribute);
                }
                WebClient webClient = new WebClient();
                // The cookies are read for the URL of the page now shown, so each request carries
                // the browser's session. The header is set once and reused for every download in
                // the loop.
                webClient.Headers.Add(System.Net.HttpRequestHeader.Cookie, GetGlobalCookies(wbSAT.Document.Url.ToString()));
                // With an empty list, ultimo is -1, so the loop body never runs and the completion
                // message still appears.
                int ultimo = checked(lst.Items.Count - 1);
                int indice = 0;
                int numFallidas = 0;
                while (true)
                {
                    if (indice > ultimo)
                    {
                        break;
                    }
                    string enlace = lst.Items[indice].ToString().Trim();
                    // Files are named by list index, so a second run into the same folder
                    // overwrites CFDIV33_0.xml, CFDIV33_1.xml and so on. A failing download is
                    // counted, and the later links are still fetched.
                    try
                    {
                        webClient.DownloadFile(enlace, selectedPath + "\\CFDIV33_" + indice.ToString() + ".xml");
                    }
                    catch (WebException)
                    {
                        checked { numFallidas++; }
                    }
                    checked { indice++; }
                }
                // For example, with two failures the message reads "Proceso de descarga
                // finalizado, 2 archivos no se pudieron descargar". With no failures, the suffix
                // is empty.
                MessageBox.Show("Proceso de descarga finalizado" + (numFallidas > 0 ? ", " + numFallidas + " archivos no se pudieron descargar" : ""), "Atención", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Carpeta destino no seleccionada", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Returns the cookie string WinINet holds for url, in the form "name=value; name=value",
        /// including HttpOnly cookies that page script cannot read. It returns null when the call
        /// fails, which includes cookies that do not fit the 8192-character buffer, or when nothing
        /// is returned.
        /// </summary>
        public static string GetGlobalCookies(string url)
        {
            string result;
            uint pchCookieData = INTERNET_COOKIE_HTTPONLY;
            // The capacity matches the starting value of pchCookieData. The API receives that size
            // by reference and writes back the size it actually used.
            StringBuilder stringBuilder = new StringBuilder(checked((int)pchCookieData));
            // A null cookie name asks for all cookies of the URL, and lpReserved must be
            // IntPtr.Zero.
            if (InternetGetCookieEx(url, null, stringBuilder, ref pchCookieData, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero) && stringBuilder.Length > 0)
            {
                result = stringBuilder.ToString();
            }
            else
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// CharSet.Auto binds to the Unicode entry point on current Windows, so the StringBuilder
        /// receives UTF-16 text.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string pchURL, string pchCookieName, StringBuilder pchCookieData, ref uint pcchCookieData, int dwFlags, IntPtr lpReserved);

        private void btnEntrarSAT_Click(object sender, EventArgs e)
        {
            // Loads the receiver query page, where the user signs in and queries inside wbSAT. The
            // address is fixed here and is not read from txtWww.
            wbSAT.Navigate("https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaReceptor.aspx");
        }

        /// <summary>
        /// Validates sArchivoCfdXml against cfdv33.xsd and TimbreFiscalDigitalv11.xsd from the
        /// startup folder. It returns true only when both schemas exist and the read loop never
        /// sees bValidacionXml change. It returns false when a schema error is caught, when a
        /// schema file is missing, or when any exception occurs.
        /// </summary>
        public bool ValidarXml33(string sArchivoCfdXml)
        {
            bool result = false;
            string sEsquemaCfdi = Application.StartupPath + "\\cfdv33.xsd";
            string sNamespaceCfdi = "http://www.sat.gob.mx/cfd/3";
            string sEsquemaTimbre = Application.StartupPath + "\\TimbreFiscalDigitalv11.xsd";
            string sNamespaceTimbre = "http://www.sat.gob.mx/TimbreFiscalDigital";
            System.Xml.XmlReader xmlReader = null;
            try
            {
                System.Xml.XmlReaderSettings xmlReaderSettings = new System.Xml.XmlReaderSettings();
                if (File.Exists(sEsquemaCfdi) && File.Exists(sEsquemaTimbre))
                {
                    // Each Schemas.Add call pairs a target namespace with its file. Elements in
                    // other namespaces are not checked against either schema.
                    xmlReaderSettings.Schemas.Add(sNamespaceCfdi, sEsquemaCfdi);
                    xmlReaderSettings.Schemas.Add(sNamespaceTimbre, sEsquemaTimbre);
                    xmlReaderSettings.ValidationType = System.Xml.ValidationType.Schema;
                    // Because a handler is attached, schema errors are passed to OnValidationError
                    // instead of being thrown, and the reader keeps going.
                    xmlReaderSettings.ValidationEventHandler += OnValidationError;
                    xmlReader = System.Xml.XmlReader.Create(sArchivoCfdXml, xmlReaderSettings);
                    // The result starts as the current flag, normally true, so a later change in
                    // the flag can be detected.
                    result = bValidacionXml;
                    while (xmlReader.Read())
                    {
                        // The flag is compared after every node. The first error makes it differ
                        // from result, and the loop then copies the false value into result.
                        if (result != bValidacionXml)
                        {
                            result = bValidacionXml;
                            // The flag is restored to true so the next call starts in the no-error
                            // state.
                            bValidacionXml = true;
                            break;
                        }
                    }
                    xmlReader.Close();
                }
                else
                {
                    // When a schema file is missing, no file is read, and the method returns
                    // false.
                    MessageBox.Show("El esquema " + sEsquemaCfdi + " o el esquema " + sEsquemaTimbre + " para validar el comprobante no existe. Por favor, verificar que existe o validarlo en el portal del SAT", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be read is not valid, and its reader is closed here.
                result = false;
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                MessageBox.Show(ex.Message, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return result;
        }

        /// <summary>
        /// Runs synchronously for each validation event the reader raises. Each event shows its own
        /// message box, and reading waits until the box is closed.
        /// </summary>
        private void OnValidationError(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            bValidacionXml = false;
            MessageBox.Show("El archivo XML del comprobante es incorrecto. " + e.Message, "Atención", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void wbSAT_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        private void hdrTop_Paint(object sender, PaintEventArgs e)
        {
        }

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Disposal happens only on the disposing path, so it does not run from a
                // finalizer.
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                // The call sits in finally so the base form cleans up even if disposing the
                // components throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates every control, sets its properties, and nests the controls inside suspended
        /// layouts that are resumed at the end. Each control is assigned through its property,
        /// which also wires the event handlers. wbSAT starts loading the SAT home page, and the
        /// three numbered buttons sit on the right of txtWww in the order enter, query, download.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.rbn = new DevComponents.DotNetBar.RibbonControl();
            this.office2007StartButton1 = new DevComponents.DotNetBar.Office2007StartButton();
            this.stbPie = new System.Windows.Forms.StatusStrip();
            this.pnlTip = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.grpDescripcion = new ComponentFactory.Krypton.Toolkit.KryptonGroup();
            this.wbSAT = new System.Windows.Forms.WebBrowser();
            this.hdrBottom = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.btnspeDwn = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this.txtListaDatosLigados = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.lst = new System.Windows.Forms.ListBox();
            this.KryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.hdrTop = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.btnspeUp = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this.txtWww = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.btnEntrarSAT = new ComponentFactory.Krypton.Toolkit.ButtonSpecAny();
            this.btnConsultar = new ComponentFactory.Krypton.Toolkit.ButtonSpecAny();
            this.btnDescargar = new ComponentFactory.Krypton.Toolkit.ButtonSpecAny();
            ((System.ComponentModel.ISupportInitialize)(this.pnlTip)).BeginInit();
            this.pnlTip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpDescripcion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpDescripcion.Panel)).BeginInit();
            this.grpDescripcion.Panel.SuspendLayout();
            this.grpDescripcion.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hdrBottom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hdrBottom.Panel)).BeginInit();
            this.hdrBottom.Panel.SuspendLayout();
            this.hdrBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hdrTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hdrTop.Panel)).BeginInit();
            this.hdrTop.Panel.SuspendLayout();
            this.hdrTop.SuspendLayout();
            this.SuspendLayout();
            // rbn
            this.rbn.BackColor = System.Drawing.SystemColors.Control;
            this.rbn.CaptionVisible = true;
            this.rbn.Dock = System.Windows.Forms.DockStyle.Top;
            this.rbn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbn.KeyTipsFont = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbn.Location = new System.Drawing.Point(4, 1);
            this.rbn.MdiSystemItemVisible = false;
            this.rbn.Name = "rbn";
            this.rbn.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
            // QAT
            this.rbn.QuickToolbarItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.office2007StartButton1});
            this.rbn.Size = new System.Drawing.Size(994, 47);
            this.rbn.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
            this.rbn.TabGroupHeight = 14;
            this.rbn.TabGroupsVisible = true;
            this.rbn.TabIndex = 1;
            // office2007StartButton1
            this.office2007StartButton1.AutoExpandOnClick = true;
            this.office2007StartButton1.CanCustomize = false;
            this.office2007StartButton1.HotTrackingStyle = DevComponents.DotNetBar.eHotTrackingStyle.Image;
            this.office2007StartButton1.Image = global::DescargaSAT33.My.Resources.Resources.sat24;
            this.office2007StartButton1.ImagePaddingHorizontal = 2;
            this.office2007StartButton1.ImagePaddingVertical = 2;
            this.office2007StartButton1.Name = "office2007StartButton1";
            this.office2007StartButton1.ShowSubItems = false;
            // stbPie
            this.stbPie.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.stbPie.Location = new System.Drawing.Point(4, 692);
            this.stbPie.Name = "stbPie";
            this.stbPie.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.stbPie.Size = new System.Drawing.Size(994, 22);
            this.stbPie.TabIndex = 3;
            this.stbPie.Text = "statusStrip1";
            // pnlTip
            this.pnlTip.Controls.Add(this.grpDescripcion);
            this.pnlTip.Controls.Add(this.hdrBottom);
            this.pnlTip.Controls.Add(this.hdrTop);
            this.pnlTip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTip.Location = new System.Drawing.Point(4, 48);
            this.pnlTip.Name = "pnlTip";
            this.pnlTip.Padding = new System.Windows.Forms.Padding(5);
            this.pnlTip.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.pnlTip.PanelBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this.pnlTip.Size = new System.Drawing.Size(994, 644);
            this.pnlTip.TabIndex = 4;
            // grpDescripcion
            this.grpDescripcion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpDescripcion.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.ControlClient;
            this.grpDescripcion.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.grpDescripcion.Location = new System.Drawing.Point(5, 84);
            this.grpDescripcion.Name = "grpDescripcion";
            this.grpDescripcion.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            // grpDescripcion.Panel
            this.grpDescripcion.Panel.Controls.Add(this.wbSAT);
            this.grpDescripcion.Panel.Padding = new System.Windows.Forms.Padding(3);
            this.grpDescripcion.Size = new System.Drawing.Size(984, 417);
            this.grpDescripcion.StateCommon.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.grpDescripcion.StateCommon.Border.GraphicsHint = ComponentFactory.Krypton.Toolkit.PaletteGraphicsHint.None;
            this.grpDescripcion.TabIndex = 2;
            // wbSAT
            this.wbSAT.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbSAT.Location = new System.Drawing.Point(3, 3);
            this.wbSAT.MinimumSize = new System.Drawing.Size(20, 20);
            this.wbSAT.Name = "wbSAT";
            this.wbSAT.Size = new System.Drawing.Size(976, 411);
            this.wbSAT.TabIndex = 4;
            this.wbSAT.Url = new System.Uri("http://www.sat.gob.mx/", System.UriKind.Absolute);
            // hdrBottom
            this.hdrBottom.AutoSize = true;
            this.hdrBottom.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.btnspeDwn});
            this.hdrBottom.CollapseTarget = ComponentFactory.Krypton.Toolkit.HeaderGroupCollapsedTarget.CollapsedToSecondary;
            this.hdrBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hdrBottom.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.hdrBottom.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.hdrBottom.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Primary;
            this.hdrBottom.HeaderStyleSecondary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Secondary;
            this.hdrBottom.HeaderVisiblePrimary = false;
            this.hdrBottom.Location = new System.Drawing.Point(5, 501);
            this.hdrBottom.Name = "hdrBottom";
            this.hdrBottom.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            // hdrBottom.Panel
            this.hdrBottom.Panel.Controls.Add(this.txtListaDatosLigados);
            this.hdrBottom.Panel.Controls.Add(this.lst);
            this.hdrBottom.Panel.Controls.Add(this.KryptonLabel2);
            this.hdrBottom.Panel.Padding = new System.Windows.Forms.Padding(5);
            this.hdrBottom.Size = new System.Drawing.Size(984, 138);
            this.hdrBottom.StateCommon.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)(((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left) | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.hdrBottom.TabIndex = 0;
            this.hdrBottom.ValuesPrimary.Description = "";
            this.hdrBottom.ValuesPrimary.Heading = "";
            this.hdrBottom.ValuesPrimary.Image = null;
            this.hdrBottom.ValuesSecondary.Description = "";
            this.hdrBottom.ValuesSecondary.Heading = "Datos a descargar...";
            this.hdrBottom.ValuesSecondary.Image = null;
            // btnspeDwn
            this.btnspeDwn.Edge = ComponentFactory.Krypton.Toolkit.PaletteRelativeEdgeAlign.Inherit;
            this.btnspeDwn.ExtraText = "";
            this.btnspeDwn.HeaderLocation = ComponentFactory.Krypton.Toolkit.HeaderLocation.SecondaryHeader;
            this.btnspeDwn.Image = null;
            this.btnspeDwn.Orientation = ComponentFactory.Krypton.Toolkit.PaletteButtonOrientation.Inherit;
            this.btnspeDwn.Text = "";
            this.btnspeDwn.Type = ComponentFactory.Krypton.Toolkit.PaletteButtonSpecStyle.ArrowDown;
            this.btnspeDwn.UniqueName = "A07748CCD08E4E46A07748CCD08E4E46";
            // txtListaDatosLigados
            this.txtListaDatosLigados.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.BoldControl;
            this.txtListaDatosLigados.Location = new System.Drawing.Point(8, 3);
            this.txtListaDatosLigados.Name = "txtListaDatosLigados";
            this.txtListaDatosLigados.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.txtListaDatosLigados.Size = new System.Drawing.Size(113, 20);
            this.txtListaDatosLigados.TabIndex = 34;
            this.txtListaDatosLigados.Text = "Listado de enlaces:";
            this.txtListaDatosLigados.Values.ExtraText = "";
            this.txtListaDatosLigados.Values.Image = null;
            this.txtListaDatosLigados.Values.Text = "Listado de enlaces:";
            // lst
            this.lst.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lst.FormattingEnabled = true;
            this.lst.Location = new System.Drawing.Point(8, 26);
            this.lst.Name = "lst";
            this.lst.Size = new System.Drawing.Size(966, 82);
            this.lst.TabIndex = 4;
            // KryptonLabel2
            this.KryptonLabel2.LabelStyle = ComponentFactory.Krypton.Toolkit.LabelStyle.BoldControl;
            this.KryptonLabel2.Location = new System.Drawing.Point(975, 88);
            this.KryptonLabel2.Name = "KryptonLabel2";
            this.KryptonLabel2.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.KryptonLabel2.Size = new System.Drawing.Size(15, 20);
            this.KryptonLabel2.TabIndex = 36;
            this.KryptonLabel2.Text = "-";
            this.KryptonLabel2.Values.ExtraText = "";
            this.KryptonLabel2.Values.Image = null;
            this.KryptonLabel2.Values.Text = "-";
            // hdrTop
            this.hdrTop.AutoSize = true;
            this.hdrTop.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.btnspeUp});
            this.hdrTop.CollapseTarget = ComponentFactory.Krypton.Toolkit.HeaderGroupCollapsedTarget.CollapsedToPrimary;
            this.hdrTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.hdrTop.GroupBackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelAlternate;
            this.hdrTop.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.ControlClient;
            this.hdrTop.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Primary;
            this.hdrTop.HeaderStyleSecondary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Secondary;
            this.hdrTop.HeaderVisibleSecondary = false;
            this.hdrTop.Location = new System.Drawing.Point(5, 5);
            this.hdrTop.Name = "hdrTop";
            this.hdrTop.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            // hdrTop.Panel
            this.hdrTop.Panel.Controls.Add(this.txtWww);
            this.hdrTop.Panel.Padding = new System.Windows.Forms.Padding(5);
            this.hdrTop.Size = new System.Drawing.Size(984, 79);
            this.hdrTop.StateCommon.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)(((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left) | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.hdrTop.TabIndex = 1;
            this.hdrTop.Text = "Descarga del SAT";
            this.hdrTop.ValuesPrimary.Description = "";
            this.hdrTop.ValuesPrimary.Heading = "Descarga del SAT";
            this.hdrTop.ValuesPrimary.Image = null;
            this.hdrTop.ValuesSecondary.Description = "";
            this.hdrTop.ValuesSecondary.Heading = "Description";
            this.hdrTop.ValuesSecondary.Image = null;
            // btnspeUp
            this.btnspeUp.Edge = ComponentFactory.Krypton.Toolkit.PaletteRelativeEdgeAlign.Inherit;
            this.btnspeUp.ExtraText = "";
            this.btnspeUp.Image = null;
            this.btnspeUp.Orientation = ComponentFactory.Krypton.Toolkit.PaletteButtonOrientation.Inherit;
            this.btnspeUp.Text = "";
            this.btnspeUp.Type = ComponentFactory.Krypton.Toolkit.PaletteButtonSpecStyle.ArrowUp;
            this.btnspeUp.UniqueName = "A07748CCD08E4E46A07748CCD08E4E46";
            // txtWww
            this.txtWww.AlwaysActive = false;
            this.txtWww.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtWww.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecAny[] {
            this.btnEntrarSAT,
            this.btnConsultar,
            this.btnDescargar});
            this.txtWww.InputControlStyle = ComponentFactory.Krypton.Toolkit.InputControlStyle.Ribbon;
            this.txtWww.Location = new System.Drawing.Point(8, 8);
            this.txtWww.MaxLength = 100;
            this.txtWww.Name = "txtWww";
            this.txtWww.PaletteMode = ComponentFactory.Krypton.Toolkit.PaletteMode.Global;
            this.txtWww.Size = new System.Drawing.Size(966, 32);
            this.txtWww.TabIndex = 11;
            this.txtWww.Text = "https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaReceptor.aspx";
            // btnEntrarSAT
            this.btnEntrarSAT.Edge = ComponentFactory.Krypton.Toolkit.PaletteRelativeEdgeAlign.Inherit;
            this.btnEntrarSAT.ExtraText = "";
            this.btnEntrarSAT.Image = global::DescargaSAT33.My.Resources.Resources.sat24;
            this.btnEntrarSAT.Orientation = ComponentFactory.Krypton.Toolkit.PaletteButtonOrientation.Inherit;
            this.btnEntrarSAT.Text = "1.- Entrar al SAT";
            this.btnEntrarSAT.UniqueName = "BF79B5C366764D2ABF79B5C366764D2A";
            // btnConsultar
            this.btnConsultar.Edge = ComponentFactory.Krypton.Toolkit.PaletteRelativeEdgeAlign.Inherit;
            this.btnConsultar.ExtraText = "";
            this.btnConsultar.Image = global::DescargaSAT33.My.Resources.Resources.data3e_24;
            this.btnConsultar.Orientation = ComponentFactory.Krypton.Toolkit.PaletteButtonOrientation.Inherit;
            this.btnConsultar.Text = "2.- Consultar CFDIs";
            this.btnConsultar.UniqueName = "94BEE747EDB6483794BEE747EDB64837";
            // btnDescargar
            this.btnDescargar.Edge = ComponentFactory.Krypton.Toolkit.PaletteRelativeEdgeAlign.Inherit;
            this.btnDescargar.ExtraText = "";
            this.btnDescargar.Image = global::DescargaSAT33.My.Resources.Resources.sym28c_24;
            this.btnDescargar.Orientation = ComponentFactory.Krypton.Toolkit.PaletteButtonOrientation.Inherit;
            this.btnDescargar.Text = "3.- Descargar XMLs";
            this.btnDescargar.UniqueName = "B0DEFB71ED044EB2B0DEFB71ED044EB2";
            // frmMain
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1002, 716);
            this.Controls.Add(this.pnlTip);
            this.Controls.Add(this.stbPie);
            this.Controls.Add(this.rbn);
            this.Name = "frmMain";
            this.Text = "Descarga Masiva del SAT";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(this.pnlTip)).EndInit();
            this.pnlTip.ResumeLayout(false);
            this.pnlTip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grpDescripcion.Panel)).EndInit();
            this.grpDescripcion.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grpDescripcion)).EndInit();
            this.grpDescripcion.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hdrBottom.Panel)).EndInit();
            this.hdrBottom.Panel.ResumeLayout(false);
            this.hdrBottom.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hdrBottom)).EndInit();
            this.hdrBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hdrTop.Panel)).EndInit();
            this.hdrTop.Panel.ResumeLayout(false);
            this.hdrTop.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hdrTop)).EndInit();
            this.hdrTop.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Like the other control properties, the getter returns the backing field. The
        /// Synchronized setter holds a lock on the form instance while it assigns.
        /// </summary>
        private DevComponents.DotNetBar.RibbonControl rbn
        {
            [DebuggerNonUserCode()]
            get
            {
                return _rbn;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _rbn = value;
            }
        }

        private DevComponents.DotNetBar.Office2007StartButton office2007StartButton1
        {
            [DebuggerNonUserCode()]
            get
            {
                return _office2007StartButton1;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _office2007StartButton1 = value;
            }
        }

        private StatusStrip stbPie
        {
            [DebuggerNonUserCode()]
            get
            {
                return _stbPie;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _stbPie = value;
            }
        }

        private ComponentFactory.Krypton.Toolkit.KryptonPanel pnlTip
        {
            [DebuggerNonUserCode()]
            get
            {
                return _pnlTip;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _pnlTip = value;
            }
        }

        private ComponentFactory.Krypton.Toolkit.KryptonGroup grpDescripcion
        {
            [DebuggerNonUserCode()]
            get
            {
                return _grpDescripcion;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _grpDescripcion = value;
            }
        }

        /// <summary>
        /// Before the field is replaced, DocumentCompleted is detached from the old browser and
        /// then attached to the new one, so only the current browser raises it into this form.
        /// </summary>
        internal virtual WebBrowser wbSAT
        {
            [DebuggerNonUserCode()]
            get
            {
                return _wbSAT;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_wbSAT != null)
                {
                    _wbSAT.DocumentCompleted -= wbSAT_DocumentCompleted;
                }
                _wbSAT = value;
                if (_wbSAT != null)
                {
                    _wbSAT.DocumentCompleted += wbSAT_DocumentCompleted;
                }
            }
        }

        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup hdrBottom
        {
            [DebuggerNonUserCode()]
            get
            {
                return _hdrBottom;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _hdrBottom = value;
            }
        }

        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup btnspeDwn
        {
            [DebuggerNonUserCode()]
            get
            {
                return _btnspeDwn;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _btnspeDwn = value;
            }
        }

        private ComponentFactory.Krypton.Toolkit.KryptonLabel txtListaDatosLigados
        {
            [DebuggerNonUserCode()]
            get
            {
                return _txtListaDatosLigados;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _txtListaDatosLigados = value;
            }
        }

        /// <summary>
        /// This list is both the visible link list and the input to the download loop in
        /// btnDescargar_Click.
        /// </summary>
        internal virtual ListBox lst
        {
            [DebuggerNonUserCode()]
            get
            {
                return _lst;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _lst = value;
            }
        }

        /// <summary>
        /// The Paint handler moves with the control in the same detach-then-attach order as in
        /// wbSAT.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup hdrTop
        {
            [DebuggerNonUserCode()]
            get
            {
                return _hdrTop;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_hdrTop != null)
                {
                    _hdrTop.Paint -= hdrTop_Paint;
                }
                _hdrTop = value;
                if (_hdrTop != null)
                {
                    _hdrTop.Paint += hdrTop_Paint;
                }
            }
        }

        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup btnspeUp
        {
            [DebuggerNonUserCode()]
            get
            {
                return _btnspeUp;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _btnspeUp = value;
            }
        }

        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtWww
        {
            [DebuggerNonUserCode()]
            get
            {
                return _txtWww;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _txtWww = value;
            }
        }

        /// <summary>
        /// Assigning this property connects the "1.- Entrar al SAT" button to btnEntrarSAT_Click.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.ButtonSpecAny btnEntrarSAT
        {
            [DebuggerNonUserCode()]
            get
            {
                return _btnEntrarSAT;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_btnEntrarSAT != null)
                {
                    _btnEntrarSAT.Click -= btnEntrarSAT_Click;
                }
                _btnEntrarSAT = value;
                if (_btnEntrarSAT != null)
                {
                    _btnEntrarSAT.Click += btnEntrarSAT_Click;
                }
            }
        }

        private ComponentFactory.Krypton.Toolkit.KryptonLabel KryptonLabel2
        {
            [DebuggerNonUserCode()]
            get
            {
                return _KryptonLabel2;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _KryptonLabel2 = value;
            }
        }

        internal virtual ComponentFactory.Krypton.Toolkit.ButtonSpecAny btnConsultar
        {
            [DebuggerNonUserCode()]
            get
            {
                return _btnConsultar;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _btnConsultar = value;
            }
        }

        internal virtual ComponentFactory.Krypton.Toolkit.ButtonSpecAny btnDescargar
        {
            [DebuggerNonUserCode()]
            get
            {
                return _btnDescargar;
            }
            [DebuggerNonUserCode()]
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Assigning btnDescargar is what connects the "3.- Descargar XMLs" button to
                // btnDescargar_Click. No other shown code wires that handler.
                if (_btnDescargar != null)
                {
                    _btnDescargar.Click -= btnDescargar_Click;
                }
                _btnDescargar = value;
                if (_btnDescargar != null)
                {
                    _btnDescargar.Click += btnDescargar_Click;
                }
            }
        }
    }
}
