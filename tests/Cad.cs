// Помощник тестов: чертёж заглушки, команды по имени с ответами из сценария и ответы на окна диалога.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AcadHost;

using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Static helper shared by all tests. Its static constructor runs once, before the first use of
/// Cad, and installs the Idle handler that answers windows. The other members read whichever
/// document is active at the time of the call.
/// </summary>
static class Cad
{
    /// <summary>
    /// Pending window answers. Each pairs a predicate that accepts a form with the action run on
    /// it. The earliest matching answer wins and is then removed, so two answers for the same form
    /// type serve two successive windows.
    /// </summary>
    private static readonly List<Tuple<Func<Form, bool>, Action<Form>>> answers = new List<Tuple<Func<Form, bool>, Action<Form>>>();
    /// <summary>
    /// Forms whose answer is still queued through BeginInvoke. Idle fires repeatedly, and this set
    /// keeps one window from being answered or logged twice in that time.
    /// </summary>
    private static readonly HashSet<Form> handled = new HashSet<Form>();
    /// <summary>
    /// Describe text of every window seen, in the order they appeared. New clears it.
    /// </summary>
    public static readonly List<string> Shown = new List<string>();

    static Cad()
    {
        Host.Load(typeof(MiteDor.Start).Assembly);
        // Окну отвечают из очереди сообщений, когда оно уже показано; неожиданное окно закрывается
        Application.Idle += (s, e) =>
        {
            // ToList takes a snapshot, because answering a window closes it and would change
            // OpenForms during the loop. Only visible forms that are not already being answered
            // are taken.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !handled.Contains(f)).ToList())
            {
                handled.Add(f);
                Shown.Add(Describe(f));
                int i = answers.FindIndex(a => a.Item1(f));
                // With no matching answer, DialogResult is set to Cancel before Close, so a
                // ShowDialog caller receives Cancel.
                Action<Form> act = i >= 0 ? answers[i].Item2 : (x => { x.DialogResult = DialogResult.Cancel; x.Close(); });
                // Removing the answer makes it one-shot.
                if (i >= 0) answers.RemoveAt(i);
                // The action is deferred to the form's message loop. The form leaves handled only
                // after the action has run, so a window still visible afterwards is picked up on a
                // later Idle and gets the next matching answer or Cancel.
                f.BeginInvoke((Action)(() => { act(f); handled.Remove(f); }));
            }
        };
    }

    // Текст окна: заголовок и, для MessageBox, сообщение
    public static string Describe(Form f) =>
        f.Text + ": " + f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(f);

    /// <summary>
    /// Drops queued answers, the window log and the view log left by an earlier test, then opens a
    /// drawing through Host.NewDrawing. The file name is null when omitted.
    /// </summary>
    public static Autodesk.AutoCAD.ApplicationServices.Document New(string fileName = null)
    {
        answers.Clear();
        Shown.Clear();
        Views.Clear();
        return Host.NewDrawing(fileName);
    }

    // Сохранённый чертёж в новой временной папке; возвращает папку
    public static string NewSaved()
    {
        // A GUID-named folder per call keeps workbooks written beside one test's drawing apart
        // from another test's.
        string dir = Path.Combine(Path.GetTempPath(), "fence-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        New(Path.Combine(dir, "fence.dwg"));
        return dir;
    }

    /// <summary>
    /// Resolved from the active document on every access.
    /// </summary>
    public static Database Db => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

    // Выполняет сценарий командной строки до его конца; возвращает вывод
    public static string Run(params string[] lines)
    {
        // Output and input are replaced on each call. Lines are joined with a trailing newline, so
        // Run("EDGR", "3000,0") feeds "EDGR\n3000,0\n" and a final empty line is also read in
        // full.
        var output = new StringWriter();
        Host.Out = output;
        Host.In = new Script(string.Join("\n", lines) + "\n");
        Host.Run();
        // Holds only what was written during this call.
        return output.ToString();
    }

    // Центр вида в момент чтения каждого ответа
    public static readonly List<Autodesk.AutoCAD.Geometry.Point3d> Views = new List<Autodesk.AutoCAD.Geometry.Point3d>();

    /// <summary>
    /// Records VIEWCTR before handing out each line, so Views[i] is the view centre at the moment
    /// script line i was read.
    /// </summary>
    private class Script : StringReader
    {
        public Script(string s) : base(s) { }
        public override string ReadLine()
        {
            Views.Add((Autodesk.AutoCAD.Geometry.Point3d)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWCTR"));
            return base.ReadLine();
        }
    }

    // Ответ на окно типа T: настроить поля и нажать кнопку
    public static void Dialog<T>(string button, Action<T> fill = null) where T : Form =>
        answers.Add(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f is T, f =>
        {
            // fill runs before the click, so controls are set as a user would set them before
            // pressing the button.
            fill?.Invoke((T)f);
            // Find also searches nested controls, and [0] takes the first match. An empty result
            // throws inside the deferred action.
            Click(f.Controls.Find(button, true)[0]);
        }));

    // Ответ на MessageBox
    public static void Message(DialogResult result) =>
        answers.Add(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = result));

    // Нажатие кнопки, как мышью
    public static void Click(Control button) =>
        typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });

    /// <summary>
    /// Finds the named control at any depth and casts it. The first match is used.
    /// </summary>
    public static T Control<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    // Забор из трёх участков: 3 панели по +X, поворот на 90° и 2 панели, поворот и 1 панель; зАвершить
    public static string Fence()
    {
        // button1 keeps the dialog defaults. The segments are 7590, 5140 and 2610 mm long.
        Dialog<Perimeter.Panels>("button1");
        Run("PRMTR", "0,0", "7590,0", "7590,5140", "4980,5140", "");
        // Single throws unless exactly one fence reference exists. The FENSYS- prefix is cut off
        // to leave the fence's own name.
        return Fensys().Name.Substring("FENSYS-".Length);
    }

    /// <summary>
    /// The block table and model space are each read through Get, and each entity likewise.
    /// </summary>
    public static IEnumerable<Entity> ModelSpace =>
        ((BlockTableRecord)Get(((BlockTable)Get(Db.BlockTableId))[BlockTableRecord.ModelSpace])).Cast<ObjectId>().Select(id => (Entity)Get(id));

    public static DBObject Get(ObjectId id)
    {
        // Each call opens and ends a transaction of its own.
        using (Transaction tr = Db.TransactionManager.StartTransaction()) return tr.GetObject(id, OpenMode.ForRead);
    }

    /// <summary>
    /// The block table indexer is given the name. An absent name is not caught here.
    /// </summary>
    public static BlockTableRecord Block(string name) => (BlockTableRecord)Get(((BlockTable)Get(Db.BlockTableId))[name]);

    /// <summary>
    /// Tests with two fences cannot use this, because Single throws. They select by name instead.
    /// </summary>
    public static BlockReference Fensys() => ModelSpace.OfType<BlockReference>().Single(r => r.Name.StartsWith("FENSYS-"));

    // Вставки блоков внутри блока name, с вложенными (кроме блоков библиотеки)
    public static List<BlockReference> Inside(string name) =>
        Block(name).Cast<ObjectId>().Select(Get).OfType<BlockReference>()
            .SelectMany(r => r.Name == "" ? Inside(r).Prepend(r) : new[] { r }).ToList();

    /// <summary>
    /// Reads the direct references in r's definition, one level only. The public overload expands
    /// only references whose Name is empty.
    /// </summary>
    private static IEnumerable<BlockReference> Inside(BlockReference r) =>
        ((BlockTableRecord)Get(r.BlockTableRecord)).Cast<ObjectId>().Select(Get).OfType<BlockReference>();

    /// <summary>
    /// Keeps each TypedValue's Value in order and drops its type code, so assertions compare plain
    /// objects.
    /// </summary>
    public static object[] Values(ResultBuffer rb) => rb.AsArray().Select(v => v.Value).ToArray();

    public static object[] Record(string key)
    {
        var nod = (DBDictionary)Get(Db.NamedObjectsDictionaryId);
        // Returns null when the named objects dictionary has no such key, and the Xrecord's values
        // otherwise.
        return nod.Contains(key) ? Values(((Xrecord)Get(nod.GetAt(key))).Data) : null;
    }
}
