// Stand-in for ComponentFactory.Krypton.Toolkit (not served here): plain Windows Forms controls with
// only the members frmMain sets. Palette, style and edge settings are kept and not drawn; each
// ButtonSpecAny of a text box shows as a button beside it, and a click on it raises its Click.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public enum PaletteMode { Global }
    public enum PaletteBackStyle { PanelClient, PanelAlternate, ControlClient }
    public enum PaletteBorderStyle { ControlClient }
    [Flags] public enum PaletteDrawBorders { None = 0, Top = 1, Bottom = 2, Left = 4, Right = 8 }
    public enum PaletteGraphicsHint { None }
    public enum PaletteRelativeEdgeAlign { Inherit }
    public enum PaletteButtonOrientation { Inherit }
    public enum PaletteButtonSpecStyle { ArrowUp, ArrowDown }
    public enum HeaderGroupCollapsedTarget { CollapsedToPrimary, CollapsedToSecondary }
    public enum HeaderStyle { Primary, Secondary }
    public enum HeaderLocation { PrimaryHeader, SecondaryHeader }
    public enum LabelStyle { BoldControl }
    public enum InputControlStyle { Ribbon }

    public class ButtonSpec : Component
    {
        public PaletteRelativeEdgeAlign Edge { get; set; }
        public PaletteButtonOrientation Orientation { get; set; }
        public string ExtraText { get; set; }
        public string UniqueName { get; set; }
        public virtual string Text { get; set; }
        public virtual Image Image { get; set; }
    }

    public class ButtonSpecHeaderGroup : ButtonSpec
    {
        public PaletteButtonSpecStyle Type { get; set; }
        public HeaderLocation HeaderLocation { get; set; }
    }

    public class ButtonSpecAny : ButtonSpec
    {
        internal readonly Button Boton = new Button { AutoSize = true, Dock = DockStyle.Right, TextImageRelation = TextImageRelation.ImageBeforeText };

        public event EventHandler Click;

        public ButtonSpecAny()
        {
            Boton.Click += (s, e) => { if (Click != null) Click(this, e); };
        }

        public override string Text { get { return Boton.Text; } set { Boton.Text = value; } }
        public override Image Image { get { return Boton.Image; } set { Boton.Image = value; } }
    }

    public class ButtonSpecCollection<T> : Collection<T>
    {
        internal Action<T> Agregado;

        public void AddRange(T[] specs)
        {
            foreach (T spec in specs) Add(spec);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (Agregado != null) Agregado(item);
        }
    }

    public class PaletteBorder
    {
        public PaletteDrawBorders DrawBorders { get; set; }
        public PaletteGraphicsHint GraphicsHint { get; set; }
    }

    public class PaletteState
    {
        public PaletteBorder Border { get; } = new PaletteBorder();
    }

    /// <summary>
    /// Text, heading and image of a label or a header, shown by its Label.
    /// </summary>
    public class LabelValues
    {
        private readonly Label etiqueta;

        internal LabelValues(Label etiqueta) { this.etiqueta = etiqueta; }

        public string Text { get { return etiqueta.Text; } set { etiqueta.Text = value; } }
        public string Heading { get { return Text; } set { Text = value; } }
        public Image Image { get { return etiqueta.Image; } set { etiqueta.Image = value; } }
        public string Description { get; set; }
        public string ExtraText { get; set; }
    }

    public class KryptonPanel : Panel, ISupportInitialize
    {
        public PaletteMode PaletteMode { get; set; }
        public PaletteBackStyle PanelBackStyle { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonGroup : KryptonPanel
    {
        public KryptonGroup()
        {
            Controls.Add(Panel);
        }

        public KryptonPanel Panel { get; } = new KryptonPanel { Dock = DockStyle.Fill };

        // The panel takes its size at once, before the layout, so that the anchors of the controls
        // the form places in it afterwards are measured against that size.
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Panel.Size = new Size(ClientSize.Width, ClientSize.Height - Controls.OfType<Label>().Sum(l => l.Height));
        }

        public PaletteState StateCommon { get; } = new PaletteState();
        public PaletteBackStyle GroupBackStyle { get; set; }
        public PaletteBorderStyle GroupBorderStyle { get; set; }
    }

    public class KryptonHeaderGroup : KryptonGroup
    {
        private readonly Label primario = new Label { Dock = DockStyle.Top, Height = 26, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption };
        private readonly Label secundario = new Label { Dock = DockStyle.Bottom, Height = 20, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.InactiveCaption };

        public KryptonHeaderGroup()
        {
            primario.Font = new Font(primario.Font.FontFamily, 11f, FontStyle.Bold);
            Controls.Add(primario);
            Controls.Add(secundario);
            Panel.BringToFront();
            ValuesPrimary = new LabelValues(primario);
            ValuesSecondary = new LabelValues(secundario);
        }

        // Keeps the size the form gives it.
        public override bool AutoSize { get { return false; } set { } }
        public LabelValues ValuesPrimary { get; }
        public LabelValues ValuesSecondary { get; }
        public ButtonSpecCollection<ButtonSpecHeaderGroup> ButtonSpecs { get; } = new ButtonSpecCollection<ButtonSpecHeaderGroup>();
        public bool HeaderVisiblePrimary { get { return primario.Parent == this; } set { Muestra(primario, value); } }
        public bool HeaderVisibleSecondary { get { return secundario.Parent == this; } set { Muestra(secundario, value); } }
        public HeaderStyle HeaderStylePrimary { get; set; }
        public HeaderStyle HeaderStyleSecondary { get; set; }
        public HeaderGroupCollapsedTarget CollapseTarget { get; set; }

        private void Muestra(Label encabezado, bool visible)
        {
            if (visible) Controls.Add(encabezado); else Controls.Remove(encabezado);
        }
    }

    public class KryptonLabel : Label
    {
        private LabelStyle estilo;

        public KryptonLabel()
        {
            AutoSize = true;
            Values = new LabelValues(this);
        }

        public LabelValues Values { get; }
        public PaletteMode PaletteMode { get; set; }
        // BoldControl, the only style used, is the bold control font.
        public LabelStyle LabelStyle { get { return estilo; } set { estilo = value; Font = new Font(Font, FontStyle.Bold); } }
    }

    public class KryptonTextBox : Panel
    {
        private readonly TextBox texto = new TextBox { Dock = DockStyle.Fill };

        public KryptonTextBox()
        {
            Controls.Add(texto);
            // Each new button goes to the back, so it docks first, at the far right; the text
            // stays in front and fills what is left.
            ButtonSpecs.Agregado = spec => { Controls.Add(spec.Boton); spec.Boton.SendToBack(); };
        }

        public ButtonSpecCollection<ButtonSpecAny> ButtonSpecs { get; } = new ButtonSpecCollection<ButtonSpecAny>();
        public override string Text { get { return texto.Text; } set { texto.Text = value; } }
        public int MaxLength { get { return texto.MaxLength; } set { texto.MaxLength = value; } }
        public bool AlwaysActive { get; set; }
        public InputControlStyle InputControlStyle { get; set; }
        public PaletteMode PaletteMode { get; set; }
    }
}
