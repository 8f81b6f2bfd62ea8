// Заглушка AutoCAD: приложение, документ, системные переменные, атрибуты команд, цвета.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public class Exception : System.Exception
    {
        /// <summary>
        /// Carries only a message; the AutoCAD exception of this name also has an ErrorStatus,
        /// which this stub does not provide.
        /// </summary>
        public Exception(string message) : base(message) { }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByAci = 195 }

    public class Color
    {
        public short ColorIndex { get; private set; }
        /// <summary>
        /// The method argument is ignored, so every color made here holds just the ACI index.
        /// </summary>
        public static Color FromColorIndex(ColorMethod method, short index) => new Color { ColorIndex = index };
    }
}

// Пространства имён, из которых плагин ничего не вызывает
namespace Autodesk.AutoCAD.Windows { internal class Unused { } }
namespace Autodesk.AutoCAD.BoundaryRepresentation { internal class Unused { } }
namespace Autodesk.AutoCAD.GraphicsSystem { internal class Unused { } }
namespace Autodesk.AutoCAD.Internal { internal class Unused { } }
namespace Autodesk.AutoCAD.LayerManager { internal class Unused { } }

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);
    public delegate void BeginQuitEventHandler(object sender, BeginQuitEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name) { Name = name; }
        public string Name { get; }
    }

    public class BeginQuitEventArgs : EventArgs { }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; internal set; }
    }

    public class Document
    {
        internal Document(string fileName)
        {
            Name = fileName;
            Database = new Database(true, false);
            Editor = new Editor(this);
        }
        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;

        // Текст становится вводом, который выполнится после текущей команды
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) =>
            AcadHost.Host.Queue(command);
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
        public static event SystemVariableChangedEventHandler SystemVariableChanged
        {
            add => Core.Application.SystemVariableChanged += value;
            remove => Core.Application.SystemVariableChanged -= value;
        }
        public static event BeginQuitEventHandler BeginQuit
        {
            add => Core.Application.BeginQuit += value;
            remove => Core.Application.BeginQuit -= value;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>
        /// Only these names plus CLAYER, VIEWCTR and VIEWSIZE are known here; any other system
        /// variable, which real AutoCAD would have, throws ArgumentException on get or set.
        /// </summary>
        private static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            ["OSMODE"] = (short)4133, ["DWGTITLED"] = (short)0, ["DWGPREFIX"] = "", ["COLORTHEME"] = (short)0,
            ["RIBBONICONRESIZE"] = (short)1, ["WSCURRENT"] = "Drafting & Annotation"
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static event SystemVariableChangedEventHandler SystemVariableChanged;
        public static event BeginQuitEventHandler BeginQuit;

        private static Database Db => DocumentManager.MdiActiveDocument.Database;
        private static ViewportTableRecord View => (ViewportTableRecord)Db.ActiveViewportId.Object;

        internal static bool IsVariable(string name) =>
            variables.ContainsKey(name) || name.Equals("CLAYER", StringComparison.OrdinalIgnoreCase)
            || name.Equals("VIEWCTR", StringComparison.OrdinalIgnoreCase) || name.Equals("VIEWSIZE", StringComparison.OrdinalIgnoreCase);

        public static object GetSystemVariable(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "CLAYER": return ((LayerTableRecord)Db.Clayer.Object).Name;
                case "VIEWCTR": return new Point3d(View.CenterPoint.X, View.CenterPoint.Y, 0);
                case "VIEWSIZE": return View.Height;
                default: return variables.TryGetValue(name, out object v) ? v : throw new ArgumentException("eInvalidInput: " + name);
            }
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (name.Equals("CLAYER", StringComparison.OrdinalIgnoreCase))
                Db.Clayer = ((LayerTable)Db.LayerTableId.Object)[Convert.ToString(value)];
            else if (variables.TryGetValue(name, out object old))
                variables[name] = Convert.ChangeType(value, old.GetType());
            else throw new ArgumentException("eInvalidInput: " + name);
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name.ToUpperInvariant()));
        }

        /// <summary>
        /// Prints the message to the host's output, prefixing each line with "** ", instead of
        /// opening a modal dialog as AutoCAD does.
        /// </summary>
        public static void ShowAlertDialog(string message) => AcadHost.Host.Out.WriteLine("\n** " + message.Replace("\n", "\n** "));

        internal static void Quit() => BeginQuit?.Invoke(null, new BeginQuitEventArgs());
    }
}
