// Stand-in for DevComponents.DotNetBar (not served here): the ribbon form is a plain Form and the
// ribbon a plain strip, with only the members frmMain sets.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eDotNetBarStyle { Office2007 }
    public enum eHotTrackingStyle { Image }

    public class Office2007RibbonForm : Form { }

    public class BaseItem : Component
    {
        public string Name { get; set; }
        public Image Image { get; set; }
        public bool CanCustomize { get; set; }
    }

    public class Office2007StartButton : BaseItem
    {
        public bool AutoExpandOnClick { get; set; }
        public bool ShowSubItems { get; set; }
        public eHotTrackingStyle HotTrackingStyle { get; set; }
        public int ImagePaddingHorizontal { get; set; }
        public int ImagePaddingVertical { get; set; }
    }

    public class RibbonControl : Panel
    {
        public List<BaseItem> QuickToolbarItems { get; } = new List<BaseItem>();
        public eDotNetBarStyle Style { get; set; }
        public Font KeyTipsFont { get; set; }
        public bool CaptionVisible { get; set; }
        public bool MdiSystemItemVisible { get; set; }
        public bool TabGroupsVisible { get; set; }
        public int TabGroupHeight { get; set; }
    }
}
