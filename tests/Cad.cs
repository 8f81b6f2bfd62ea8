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

static class Cad
{
    private static readonly List<Tuple<Func<Form, bool>, Action<Form>>> answers = new List<Tuple<Func<Form, bool>, Action<Form>>>();
    private static readonly HashSet<Form> handled = new HashSet<Form>();
    public static readonly List<string> Shown = new List<string>();

    static Cad()
    {
        Host.Load(typeof(MiteDor.Start).Assembly);
        // Окну отвечают из очереди сообщений, когда оно уже показано; неожиданное окно закрывается
        Application.Idle += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !handled.Contains(f)).ToList())
            {
                handled.Add(f);
                Shown.Add(Describe(f));
                int i = answers.FindIndex(a => a.Item1(f));
                Action<Form> act = i >= 0 ? answers[i].Item2 : (x => { x.DialogResult = DialogResult.Cancel; x.Close(); });
                if (i >= 0) answers.RemoveAt(i);
                f.BeginInvoke((Action)(() => act(f)));
            }
        };
    }

    // Текст окна: заголовок и, для MessageBox, сообщение
    public static string Describe(Form f) =>
        f.Text + ": " + f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(f);

    public static Autodesk.AutoCAD.ApplicationServices.Document New(string fileName = null)
    {
        answers.Clear();
        Shown.Clear();
        return Host.NewDrawing(fileName);
    }

    public static Database Db => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

    // Выполняет сценарий командной строки до его конца; возвращает вывод
    public static string Run(params string[] lines)
    {
        var output = new StringWriter();
        Host.Out = output;
        Host.In = new StringReader(string.Join("\n", lines) + "\n");
        Host.Run();
        return output.ToString();
    }

    // Ответ на окно типа T: настроить поля и нажать кнопку
    public static void Dialog<T>(string button, Action<T> fill = null) where T : Form =>
        answers.Add(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f is T, f =>
        {
            fill?.Invoke((T)f);
            Click(f.Controls.Find(button, true)[0]);
        }));

    // Ответ на MessageBox
    public static void Message(DialogResult result) =>
        answers.Add(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f.GetType().Name == "MessageBoxForm", f => f.DialogResult = result));

    // Нажатие кнопки, как мышью
    public static void Click(Control button) =>
        typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });

    public static T Control<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];
}
