/*
 * Registers AutoCAD commands that build a ribbon tab holding one panel of eight large buttons, and
 * commands that pass work on to routines in other namespaces. FLStart, FLite and RLite all go
 * through FLite1. FLite1 removes any tab with the fixed Id and Title, then rebuilds it. The mode
 * argument picks the second button's command, and COLORTHEME picks each button's icon. Clicking a
 * button runs RibbonCommandHandler.Execute, which types the button's CommandParameter into the
 * command line, where it reaches one of the command methods below. Two static fields keep the
 * event handlers subscribed by the latest build, so rebuilding does not stack them.
 */
using System;
using System.Collections.Generic;   // Набор сборок стандартной библиотеки .NET
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;      // Набор API AutoCAD
using Autodesk.AutoCAD.DatabaseServices; // Работа с чертежом и объектами базы данных
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using System.Windows.Controls;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


[assembly: CommandClass(typeof(MiteDor.Start))]
namespace MiteDor
{
    /// <summary>
    /// Класс Start. Содержит различные команды.
    /// Этот класс должен быть public.
    /// </summary>
    public class Start
    {
        ///////////////////////////// Команды плагина (публичные статические методы) ////////////////////

        // Помечаем метод как command-method, указывая имя команды
        // Пример запуска : КОМАНДА
        [CommandMethod("FLStart")]    
        public static void FLStart()
        {
            // Mode 2 is the first-start mode: FLite1 shows the message, then builds the tab
            // exactly as mode 0 does.
            FLite1(2);
        } // end of method

        [CommandMethod("FLite")]
        public static void FLite()
        {
            // Mode 0 builds the tab with the second button set to start editing (_edgr).
            FLite1(0);
        }

        [CommandMethod("RLite")]
        public static void RLite()
        {
            // Mode 1 builds the same tab, but the second button finishes editing (_stev) and shows
            // the pressed icon. Together, RLite and FLite switch that button between its two
            // states.
            FLite1(1);
        }

        // Обработчик переменных последней построенной вкладки (снимается перед новой подпиской) и обработчик выхода,
        // который возвращает RIBBONICONRESIZE первого вызова FLite1 (подписывается один раз)
        private static SystemVariableChangedEventHandler sysVarChangedHandler;
        private static BeginQuitEventHandler beginQuitHandler;

        /// <summary>
        /// keyBatton2 picks the second button's state: 0 starts editing, 1 finishes editing, and 2
        /// shows the message and then acts like 0. Any other value leaves that button with no
        /// command, text or image. The local functions below capture keyBatton2 and iconSizeKey, so
        /// each call's handlers keep the values from that call.
        /// </summary>
        public static void FLite1(int keyBatton2)
        {
            if (keyBatton2 == 2)
            {
                // Runs only in mode 2, before any ribbon work. keyBatton2 is then reset so the
                // button setup below follows the mode 0 branches.
                FliteNet.GetingMessege("MiteDor", "Nothing", "MiteDor", "ru");
                keyBatton2 = 0;
            }
            // Read before the rebuild because addBatton forces RIBBONICONRESIZE to 0. A later call
            // reads that 0 here, which is why only the quit handler from the first build holds the
            // user's value.
            int iconSizeKey = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices
                                .Application.GetSystemVariable("RIBBONICONRESIZE"));
            
    
            // Removing first means FindRibbonTab in BlockBuildRibbon normally returns false. Each
            // command therefore rebuilds the tab with the current mode and theme instead of
            // keeping a stale one.
            RemoveRibbonTab();
            BlockBuildRibbon();

            void RemoveRibbonTab()
            {
                RibbonControl ribbon = ComponentManager.Ribbon;
                try
                {
                    foreach (RibbonTab tab in ribbon.Tabs)
                    {
                        // A tab counts as this plugin's only if both Id and Title match, the same
                        // test FindRibbonTab uses.
                        if (tab.Id.Equals("TELMETRA_ID") & tab.Title.Equals("TELMETRA"))
                        {
                            ribbon.Tabs.Remove(tab);
                            // Detaches the handler from the build that made the removed tab;
                            // BlockBuildRibbon attaches a fresh one when it rebuilds.
                            Application.SystemVariableChanged -= sysVarChangedHandler;
                            // The break is required because removing from Tabs while the foreach
                            // goes on would invalidate the enumerator on its next step.
                            break;
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception e)
                {
                    // Only AutoCAD runtime exceptions are caught and written to the command line;
                    // other exception types propagate to the caller.
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(e.Message);
                }

            }

            // Runs for every system variable change; only two variable names cause any work.
            void Application_SystemVariableChanged(object sender, Autodesk.AutoCAD.ApplicationServices.SystemVariableChangedEventArgs e)
            {
                // A workspace switch can drop the tab, so the tab is rebuilt only if it is
                // missing.
                if (e.Name.Equals("WSCURRENT")) BlockBuildRibbon();
                if (e.Name.Equals("COLORTHEME"))
                {
                    // A theme change needs new icons, so the tab is removed and rebuilt even if
                    // present. RemoveRibbonTab also detaches this very handler, and
                    // BlockBuildRibbon attaches a new one that captures the same keyBatton2.
                    RemoveRibbonTab();
                    BlockBuildRibbon();
                }
            }

            void Application_BeginQuit(object sender, Autodesk.AutoCAD.ApplicationServices.BeginQuitEventArgs e)
            {
                // Restores the size captured by the call that subscribed this handler, writing
                // only when the current value differs. For example, captured 1 and current 0 sets
                // it back to 1.
                if (!(iconSizeKey == Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices
                                   .Application.GetSystemVariable("RIBBONICONRESIZE"))))
                    Application.SetSystemVariable("RIBBONICONRESIZE", iconSizeKey);
            }

            void BlockBuildRibbon()
            {
                // Prevents a duplicate tab when one with the same Id and Title is already present.
                if (!FindRibbonTab())
                {
                    BuildRibbonTab();
                    // Each FLite1 call creates a delegate over a different closure, so a newly
                    // made delegate would not match the old one on -=. The stored instance must be
                    // detached instead, or every rebuild would add another handler.
                    Application.SystemVariableChanged -= sysVarChangedHandler;
                    // The assignment inside += keeps the exact delegate instance so a later -= in
                    // this method or in RemoveRibbonTab can find it.
                    Application.SystemVariableChanged += sysVarChangedHandler = Application_SystemVariableChanged;
                    // Subscribed once per session. Later builds keep the first handler, and with
                    // it the icon size captured at the first build.
                    if (beginQuitHandler == null) Application.BeginQuit += beginQuitHandler = Application_BeginQuit;
                }
            }

            void BuildRibbonTab()
            {
                try
                {

                    RibbonControl ribbonControl = ComponentManager.Ribbon;
                    RibbonTab tab = new RibbonTab();
                    tab.Title = "TELMETRA";
                    tab.Id = "TELMETRA_ID";
                    // The tab is added before its buttons and then made active so it comes to the
                    // front; UpdateLayout refreshes the ribbon after the change.
                    ribbonControl.Tabs.Add(tab);
                    addBatton(tab);
                    tab.IsActive = true;
                    ribbonControl.UpdateLayout();
                }
                catch (System.Exception e)
                {
                    // Failures while creating or adding the tab are written to the command line
                    // instead of ending the command with an exception.
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(e.Message);
                }
            }

            void addBatton(RibbonTab ribTab)
            {
                // COLORTHEME 0 selects the Dark icon variants for every button below; any other
                // value selects the plain ones.
                int themeColor = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices
                                    .Application.GetSystemVariable("COLORTHEME"));
                // Set before any button is created and not restored in this method; the BeginQuit
                // handler puts back the value saved at the first build.
                Application.SetSystemVariable("RIBBONICONRESIZE", 0);
                try
                {
                    RibbonPanelSource panSource = new RibbonPanelSource();
                    panSource.Title = "MiteDor";
                    RibbonPanel panel = new RibbonPanel();
                    panel.Source = panSource;
                    ribTab.Panels.Add(panel);

                    // Each button gets a fresh tooltip. The chained assignments copy the command
                    // string into both CommandParameter and toolTip.Command, and the label into
                    // both Text and toolTip.Title.
                    RibbonToolTip toolTip = new RibbonToolTip();
                    toolTip.IsHelpEnabled = false;
                    //----------------------------КНОПКА-----------------------------------
                    RibbonButton button1 = new RibbonButton()
                    {
                        ResizeStyle = RibbonItemResizeStyles.NoResize,
                        CommandParameter = toolTip.Command = "_prmtr",
                        Name = "prmtrButton",
                        Text = toolTip.Title = "\nЧертить",
                        CommandHandler = new RibbonCommandHandler(),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Size = RibbonItemSize.Large,
                    };
                    if (themeColor == 0)
                    {
                        button1.LargeImage = pict("PerimeterDark");
                    }
                    else
                    {
                        button1.LargeImage = pict("Perimeter");
                    }
                    button1.ShowImage = true;
                    button1.ShowText = true;
                    toolTip.Content = "Проектируем забор";
                    button1.ToolTip = toolTip;
                     // panel.Source is panSource, so each Add puts the button into that source, in
                     // the order of the Add calls.
                     panel.Source.Items.Add(button1);
                    //--------------------------------------------------

                    toolTip = new RibbonToolTip();
                    toolTip.IsHelpEnabled = false;
                    //----------------------------КНОПКА-----------------------------------
                    RibbonButton button2 = new RibbonButton()
                    {
                        ResizeStyle = RibbonItemResizeStyles.NoResize,
                        Name = "edgrButton",
                        CommandHandler = new RibbonCommandHandler(),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Size = RibbonItemSize.Large,
                    };
                    // For the second button, the theme picks the icon family and keyBatton2 picks
                    // between starting (_edgr) and finishing (_stev) editing. The Press icon marks
                    // the finishing state.
                    if (themeColor == 0)
                    {
                        if (keyBatton2 == 0)
                        {
                            button2.CommandParameter = toolTip.Command = "_edgr";
                            button2.Text = toolTip.Title = "\nНачать \nРедактирование";
                            button2.LargeImage = pict("EditPerimeterDark");
                        }
                        else if(keyBatton2 == 1)
                        {
                            button2.CommandParameter = toolTip.Command = "_stev";
                            button2.Text = toolTip.Title = "\nЗавершить \nРедактирование";
                            button2.LargeImage = pict("EditPerimeterDarkPress");
                        }
                    }
                    else
                    {
                        if (keyBatton2 == 0)
                        {
                            button2.CommandParameter = toolTip.Command = "_edgr";
                            button2.Text = toolTip.Title = "\nНачать \nРедактирование";
                            button2.LargeImage = pict("EditPerimeter");
                        }
                        else if (keyBatton2 == 1)
                        {
                            button2.CommandParameter = toolTip.Command = "_stev";
                            button2.Text = toolTip.Title = "\nЗавершить \nРедактирование";
                            button2.LargeImage = pict("EditPerimeterPress");
                        }
                    }
                    button2.ShowImage = true;
                    button2.ShowText = true;
                    toolTip.Content = "Редактируем геометрию забора";
                    button2.ToolTip = toolTip;
                     panel.Source.Items.Add(button2);
                    //--------------------------------------------------
                    toolTip = new RibbonToolTip();
                    toolTip.IsHelpEnabled = false;
                    //----------------------------КНОПКА-----------------------------------
                    RibbonButton button3 = new RibbonButton()
                    {
                        ResizeStyle = RibbonItemResizeStyles.NoResize,
                        CommandParameter = toolTip.Command = "_edco",
                        Name = "edcontButton",
                        Text = toolTip.Title = "\nСостав",
                        CommandHandler = new RibbonCommandHandler(),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Size = RibbonItemSize.Large,
                    };
                    if (themeColor == 0)
                    {
                        button3.LargeImage = pict("EditContentDark");
                    }
                    else
                    {
                        button3.LargeImage = pict("EditContent");
                    }
                    button3.ShowImage = true;
                    button3.ShowText = true;
                    toolTip.Content = "Редактируем состав элементов забора";
                    button3.ToolTip = toolTip;
                     panel.Source.Items.Add(button3);
                    //--------------------------------------------------
                    toolTip = new RibbonToolTip();
                    toolTip.IsHelpEnabled = false;
                    //----------------------------КНОПКА-----------------------------------
                    RibbonButton button4 = new RibbonButton()
                    {
                        ResizeStyle = RibbonItemResizeStyles.NoResize,
                        CommandParameter = toolTip.Command = "_AddF",
                        Name = "addfenceButton",
                        Text = toolTip.Title = "\n \nПрисоединить \nОбъект",
                        CommandHandler = new RibbonCommandHandler(),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Size = RibbonItemSize.Large,
                    };
                    if (themeColor == 0)
                    {
                        button4.LargeImage = pict("ConnectZaborDark");
                    }
                    else
                    {
                        button4.LargeImage = pict("ConnectZabor");
                    }
                    button4.ShowImage = true;
                    button4.ShowText = true;
                    toolTip.Content = "Соединяем два забора";
                    button4.ToolTip = toolTip;
                    panel.Source.Items.Add(button4);
                    //--------------------------------------------------
                    toolTip = new RibbonToolTip();
                    toolTip.IsHelpEnabled = false;
                    //----------------------------КНОПКА-----------------------------------
                    RibbonButton button5 = new RibbonButton()
                    {
                        ResizeStyle = RibbonItemResizeStyles.NoResize,
                        CommandParameter = toolTip.Command = "_gate",
                        Name = "gatesButton",
                        Text = toolTip.Title = "\nВиК",
                        CommandHandler = new RibbonCommandHandler(),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Size = RibbonItemSize.Large,
                    };
                    if (themeColor == 0)
                    {
                        button5.LargeImage = pict("GatesDark");
                    }
                    else
                    {
                        button5.LargeImage = pict("Gates");
                    }
                    button5.ShowImage = true;
                    button5.ShowText = true;
                    toolTip.Content = "Добавляем входные группы";
                    button5.ToolTip = toolTip;
                    panel.Source.Items.Add(button5);
                    //--------------------------------------------------
                    toolTip = new RibbonToolTip();
                    toolTip.IsHelpEnabled = false;
                    //----------------------------------КНОПКА---------------------------
                    RibbonButton button6 = new RibbonButton()
                    {
                        ResizeStyle = RibbonItemResizeStyles.NoResize,
                        CommandParameter = toolTip.Command = "_spec",
                        Name = "specButton",                // label — название кнопки
                        Text = toolTip.Title = "\nСпецификация",
                        CommandHandler = new RibbonCommandHandler(),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Size = RibbonItemSize.Large, 
                    };
                    if (themeColor == 0)
                    {
                        button6.LargeImage = pict("SpecDark");
                    }
                    else
                    {
                        button6.LargeImage = pict("Spec");
                    }
                    button6.ShowImage = true;
                    button6.ShowText = true;
                    toolTip.Content = "Составляем спецификацию";
                    button6.ToolTip = toolTip;
                    panel.Source.Items.Add(button6);
                    //--------------------------------------------------

                    toolTip = new RibbonToolTip();
                    toolTip.IsHelpEnabled = false;
                    //----------------------------------КНОПКА---------------------------
                    RibbonButton button7 = new RibbonButton()
                    {
                        ResizeStyle = RibbonItemResizeStyles.NoResize,
                        CommandParameter = toolTip.Command = "_pstn",
                        Name = "pstnButton",                // label — название кнопки
                        Text = toolTip.Title = "\nПозиции",
                        CommandHandler = new RibbonCommandHandler(),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Size = RibbonItemSize.Large,
                    };
                    if (themeColor == 0)
                    {
                        button7.LargeImage = pict("PositionDark");
                    }
                    else
                    {
                        button7.LargeImage = pict("Position");
                    }
                    button7.ShowImage = true;
                    button7.ShowText = true;
                    toolTip.Content = "Расставляем позиции";
                    button7.ToolTip = toolTip;
                    panel.Source.Items.Add(button7);
                    //--------------------------------------------------
                    toolTip = new RibbonToolTip();
                    toolTip.IsHelpEnabled = false;
                    //----------------------------КНОПКА-----------------------------------
                    RibbonButton button8 = new RibbonButton()
                    {
                        ResizeStyle = RibbonItemResizeStyles.NoResize,
                        CommandParameter = toolTip.Command = "_PCen",
                        Name = "pcenButton",
                        Text = toolTip.Title = "\n \nЦентр \nОбъекта",
                        CommandHandler = new RibbonCommandHandler(),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                        Size = RibbonItemSize.Large,
                    };
                    if (themeColor == 0)
                    {
                        button8.LargeImage = pict("ObjectCenterDark");
                    }
                    else
                    {
                        button8.LargeImage = pict("ObjectCenter");
                    }
                    button8.ShowImage = true;
                    button8.ShowText = true;
                    toolTip.Content = "Устанавливаем объектную привязку в центр объекта";
                    button8.ToolTip = toolTip;
                    panel.Source.Items.Add(button8);
                    //--------------------------------------------------
                }
                catch (System.Exception e)
                {
                    // An exception here leaves the panel with the buttons added so far;
                    // BuildRibbonTab still activates the tab afterwards.
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(e.Message);
                }
            }
        }

        [CommandMethod("Prmtr")]
        public static void Prmtr()
        {
            // The first button sends _prmtr, which lands on this command; the work happens in
            // Perimeter.Start.Prmtr.
            Perimeter.Start.Prmtr();
        }

        [CommandMethod("EdGr")]
        public static void EdGr()
        {
            // Target of the second button in mode 0.
            EdGraph.Start.EdGr();
        }

        [CommandMethod("StEv")]
        public static void RemovePlObjEvent()
        {
            // Target of the second button in mode 1. Unlike EdGr, it works through an
            // EdGraph.Start instance.
            EdGraph.Start edGraph = new EdGraph.Start();
            edGraph.RemovePlObjEvent();
        }

        [CommandMethod("EdCo")]
        public static void EdCo()
        {
            // Target of the third button (_edco).
            EdGraph.Start.EdCo();
        }

        [CommandMethod("PCen")]
        public static void PCen()
        {
            // Writes 1024 over the whole OSMODE bitmask, so any other running object snaps are
            // turned off rather than this bit being added to them.
            Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("OSMODE", 1024);
        }

        [CommandMethod("AddF")]
        public static void AddF()
        {
            EdGraph.Start edGraph = new EdGraph.Start();
            // AddF and gate both call RunFensysCommand with a name string; gate passes ViK, not
            // its own command name.
            edGraph.RunFensysCommand("AddF");
        }

        [CommandMethod("gate")]
        public static void gate()
        {
            EdGraph.Start edGraph = new EdGraph.Start();
            edGraph.RunFensysCommand("ViK");
        }

        [CommandMethod("spec")]
        public static void spec()
        {
            // spec and pstn share Spec1 and differ only in the string they pass.
            Specification.Start.Spec1("Spec");
        }

        [CommandMethod("pstn")]
        public static void pstn()
        {
            Specification.Start.Spec1("Pstn");
        }
        ////////////////////////////  КОНЕЦ  Команды плагина (публичные статические методы) ////////////////////






        private class RibbonCommandHandler
           : System.Windows.Input.ICommand
        {
            /// <summary>
            /// Always returns true, so this handler never disables a ribbon button.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                // return true if command can execute
                return true;
            }
            /// <summary>
            /// Required by ICommand; nothing in this class raises it, consistent with CanExecute
            /// never changing.
            /// </summary>
            public event EventHandler CanExecuteChanged;
            public void Execute(object parameter)
            {
                // Only a RibbonButton parameter is handled; any other parameter is ignored without
                // a message.
                if (parameter is RibbonButton)
                {
                    RibbonButton ribbonButton = parameter as RibbonButton;
                    // A space is added so the command line treats the string as entered; for
                    // example, "_spec" becomes "_spec ". The underscore prefix calls the global
                    // command name, which matches [CommandMethod("spec")] because command names
                    // are not case sensitive. The flags activate the document, do not wrap up an
                    // inactive one, and echo the command. A null CommandParameter sends only a
                    // space.
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.
                        DocumentManager.MdiActiveDocument.SendStringToExecute(
                                            ribbonButton.CommandParameter?.ToString() + " ", true, false, true);
                }
            }
        }









        /// <summary>
        /// Scans the ribbon's tabs using the same Id-and-Title test as RemoveRibbonTab. Returns
        /// true at the first match, and false when nothing matches or Tabs is empty.
        /// </summary>
        internal static bool FindRibbonTab()
        {
            bool key1 = false;
            RibbonControl ribbon = ComponentManager.Ribbon;
            foreach (RibbonTab tab in ribbon.Tabs)
            {
                if (tab.Id.Equals("TELMETRA_ID") & tab.Title.Equals("TELMETRA"))
                {
                    key1 = true;
                    break;
                }
                key1 = false;
            }
            return key1;
        }

        internal static BitmapImage pict(string ImageName)
        {
            // Loads a PNG embedded in the MiteDor assembly through a WPF pack URI. For example,
            // "SpecDark" resolves to SpecDark.png at the assembly's resource root.
            return new BitmapImage(new Uri("pack://application:,,,/MiteDor;component/" + ImageName + ".png"));
        }

    }
}
