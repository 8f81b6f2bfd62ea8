// Заглушка AutoCAD: лента (Autodesk.Windows). Хранит вкладки, панели и кнопки; на экран не выводится.
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public enum RibbonItemSize { Standard, Large }
    public enum RibbonItemResizeStyles { NoResize = 1 }

    public static class ComponentManager
    {
        /// <summary>
        /// Here this is always a ready instance, unlike AutoCAD, where it stays null until the
        /// ribbon has been created.
        /// </summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        /// <summary>
        /// Does nothing in this stub, whereas in AutoCAD it runs a WPF layout pass on the ribbon.
        /// </summary>
        public void UpdateLayout() { }
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonToolTip
    {
        public bool IsHelpEnabled { get; set; }
        public string Command { get; set; }
        public string Title { get; set; }
        public object Content { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        public RibbonItemResizeStyles ResizeStyle { get; set; }
        public object CommandParameter { get; set; }
        public ICommand CommandHandler { get; set; }
        public System.Windows.Controls.Orientation Orientation { get; set; }
        public RibbonItemSize Size { get; set; }
        public ImageSource LargeImage { get; set; }
        public bool ShowImage { get; set; }
        public bool ShowText { get; set; }
        public object ToolTip { get; set; }
    }
}
