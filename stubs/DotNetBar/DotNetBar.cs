// Stand-in for DevComponents.DotNetBar (not served here): the ribbon form is a plain Form and the ribbon a plain
// strip, with only the members frmMain sets.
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
        public string Name;
        public Image Image;
        public bool CanCustomize;
    }

    public class Office2007StartButton : BaseItem
    {
        public bool AutoExpandOnClick, ShowSubItems;
        public eHotTrackingStyle HotTrackingStyle;
        public int ImagePaddingHorizontal, ImagePaddingVertical;
    }

    public class RibbonControl : Panel
    {
        public readonly List<BaseItem> QuickToolbarItems = new List<BaseItem>();
        public eDotNetBarStyle Style;
        public Font KeyTipsFont;
        public bool CaptionVisible, MdiSystemItemVisible, TabGroupsVisible;
        public int TabGroupHeight;
    }
}
