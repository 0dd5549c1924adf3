// Stand-in for ComponentFactory.Krypton.Toolkit (not served here): plain Windows Forms controls with only
// the members frmMain sets; palette, style and edge settings are kept, not drawn. Each ButtonSpecAny of
// a text box shows as a button beside it, and a click on it raises its Click.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public enum PaletteMode { Global }
    public enum PaletteBackStyle { PanelClient, PanelAlternate, ControlClient }
    public enum PaletteBorderStyle { ControlClient }
    [Flags] public enum PaletteDrawBorders { Top = 1, Bottom = 2, Left = 4, Right = 8 }
    public enum PaletteGraphicsHint { None }
    public enum PaletteRelativeEdgeAlign { Inherit }
    public enum PaletteButtonOrientation { Inherit }
    public enum PaletteButtonSpecStyle { ArrowUp, ArrowDown }
    public enum HeaderGroupCollapsedTarget { CollapsedToPrimary, CollapsedToSecondary }
    public enum HeaderStyle { Primary, Secondary }
    public enum HeaderLocation { SecondaryHeader }
    public enum LabelStyle { BoldControl }
    public enum InputControlStyle { Ribbon }

    public class ButtonSpec : Component
    {
        public PaletteRelativeEdgeAlign Edge;
        public PaletteButtonOrientation Orientation;
        public string ExtraText, UniqueName;
    }

    public class ButtonSpecHeaderGroup : ButtonSpec
    {
        public PaletteButtonSpecStyle Type;
        public HeaderLocation HeaderLocation;
        public string Text;
        public Image Image;
    }

    public class ButtonSpecAny : ButtonSpec
    {
        internal readonly Button Boton = new Button { AutoSize = true, Dock = DockStyle.Right, TextImageRelation = TextImageRelation.ImageBeforeText };

        public event EventHandler Click;

        public ButtonSpecAny()
        {
            Boton.Click += (s, e) => { if (Click != null) Click(this, e); };
        }

        public string Text { set { Boton.Text = value; } }
        public Image Image { set { Boton.Image = value; } }
    }

    public class PaletteBorder
    {
        public PaletteDrawBorders DrawBorders;
        public PaletteGraphicsHint GraphicsHint;
    }

    public class PaletteState
    {
        public readonly PaletteBorder Border = new PaletteBorder();
    }

    // Text, heading and image of a label or a header, shown by its Label.
    public class LabelValues
    {
        private readonly Label etiqueta;
        public string Description, ExtraText;

        internal LabelValues(Label etiqueta) { this.etiqueta = etiqueta; }

        public string Text { set { etiqueta.Text = value; } }
        public string Heading { set { etiqueta.Text = value; } }
        public Image Image { set { etiqueta.Image = value; } }
    }

    public class KryptonPanel : Panel, ISupportInitialize
    {
        public PaletteMode PaletteMode;
        public PaletteBackStyle PanelBackStyle;
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonGroup : KryptonPanel
    {
        public readonly KryptonPanel Panel = new KryptonPanel { Dock = DockStyle.Fill };
        public readonly PaletteState StateCommon = new PaletteState();
        public PaletteBackStyle GroupBackStyle;
        public PaletteBorderStyle GroupBorderStyle;

        public KryptonGroup() { Controls.Add(Panel); }

        // The panel takes its size at once, so that the anchors of the controls the form places in it
        // afterwards are measured against that size.
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Panel.Size = new Size(ClientSize.Width, ClientSize.Height - (Controls.Count - 1) * 23);
        }
    }

    public class KryptonHeaderGroup : KryptonGroup
    {
        private readonly Label primario = new Label { Dock = DockStyle.Top, BackColor = SystemColors.ActiveCaption }, secundario = new Label { Dock = DockStyle.Bottom };
        public readonly List<ButtonSpecHeaderGroup> ButtonSpecs = new List<ButtonSpecHeaderGroup>();
        public HeaderStyle HeaderStylePrimary, HeaderStyleSecondary;
        public HeaderGroupCollapsedTarget CollapseTarget;

        public KryptonHeaderGroup()
        {
            Controls.Add(primario);
            Controls.Add(secundario);
            Panel.BringToFront();
            ValuesPrimary = new LabelValues(primario);
            ValuesSecondary = new LabelValues(secundario);
        }

        // Keeps the size the form gives it.
        public override bool AutoSize { set { } }
        public LabelValues ValuesPrimary { get; }
        public LabelValues ValuesSecondary { get; }
        public bool HeaderVisiblePrimary { set { if (!value) Controls.Remove(primario); } }
        public bool HeaderVisibleSecondary { set { if (!value) Controls.Remove(secundario); } }
    }

    public class KryptonLabel : Label
    {
        public PaletteMode PaletteMode;

        public KryptonLabel()
        {
            AutoSize = true;
            Values = new LabelValues(this);
        }

        public LabelValues Values { get; }
        // BoldControl, the only style used, is the bold control font.
        public LabelStyle LabelStyle { set { Font = new Font(Font, FontStyle.Bold); } }
    }

    public class KryptonTextBox : Panel
    {
        private readonly TextBox texto = new TextBox { Dock = DockStyle.Fill };
        public bool AlwaysActive;
        public InputControlStyle InputControlStyle;
        public PaletteMode PaletteMode;

        public KryptonTextBox()
        {
            Controls.Add(texto);
            ButtonSpecs = new ButtonSpecAnyCollection(this);
        }

        public ButtonSpecAnyCollection ButtonSpecs { get; }
        public override string Text { get { return texto.Text; } set { texto.Text = value; } }
        public int MaxLength { set { texto.MaxLength = value; } }
    }

    public class ButtonSpecAnyCollection
    {
        private readonly Control dueño;

        internal ButtonSpecAnyCollection(Control dueño) { this.dueño = dueño; }

        // Each new button goes to the back, so it docks first, at the far right; the text fills what is left.
        public void AddRange(ButtonSpecAny[] specs)
        {
            foreach (ButtonSpecAny spec in specs)
            {
                dueño.Controls.Add(spec.Boton);
                spec.Boton.SendToBack();
            }
        }
    }
}
