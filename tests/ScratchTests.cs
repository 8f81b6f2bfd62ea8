using Xunit;
using Perimeter;
using System.Windows.Forms;
public class Scratch
{
    static void Dump(string n, string o) => System.IO.File.WriteAllText("/tmp/" + n + ".txt", o + "\n--- dialogs:\n" + string.Join("\n", Cad.Shown));
    static void Fence() { Cad.Dialog<Panels>("button1"); Cad.Run("PRMTR", "0,0", "7590,0", "7590,5140", "4980,5140", ""); }
    [Fact]
    public void B_Edco()
    {
        Cad.New(); Fence();
        Cad.Dialog<Panels>("button1", f => Cad.Control<ComboBox>(f, "comboBox1").Text = "2000");
        Dump("edco", Cad.Run("EDCO", "3000,0", "3000,0", "", "LIST"));
    }
    [Fact]
    public void C_Spec()
    {
        Cad.New("/tmp/spec/drawing.dwg"); System.IO.Directory.CreateDirectory("/tmp/spec"); Fence();
        Cad.Message(DialogResult.No); Cad.Message(DialogResult.No);
        Dump("spec", Cad.Run("SPEC", "3000,0", "2", "3", "SPEC", "3000,0", "3", "7", "CHRB", "3000,0"));
    }
    [Fact]
    public void D_Pstn()
    {
        Cad.New("/tmp/spec/d2.dwg"); Fence();
        Cad.Message(DialogResult.Yes); Cad.Message(DialogResult.Yes);
        Dump("pstn", Cad.Run("PSTN", "3000,0", "3000,-1000", "PSTN", "7590,-30", "8000,-1000", "LIST"));
    }
    [Fact]
    public void E_Addf()
    {
        Cad.New(); Fence();
        Cad.Dialog<Panels>("button1"); 
        Cad.Run("PRMTR", "0,20000", "5060,20000", "");
        Dump("addf", Cad.Run("LIST", "ADDF", "0,20000", "3000,0", "3000,-500", "LIST"));
    }
    [Fact]
    public void F_Gate2()
    {
        Cad.New(); Fence();
        Cad.Dialog<ViK.vikChoise>("button1", f => { Cad.Control<RadioButton>(f, "radioButton2").Checked = true; Cad.Control<RadioButton>(f, "radioButton7").Checked = true; });
        Cad.Dialog<ViK.vikChoise>("button2");
        Dump("gate2", Cad.Run("GATE", "3000,0", "7590,0", "0", "3000,500", "GATE", "3000,0", "LIST"));
    }
    [Fact]
    public void G_Undo()
    {
        Cad.New(); 
        Cad.Dialog<Panels>("button1"); Cad.Dialog<Panels>("button1");
        Dump("undo", Cad.Run("PRMTR", "0,0", "7590,0", "7590,5140", "О", "7590,-5140", "", "PRMTR", "7590,-5140", "0,-5140", "", "LIST"));
    }
}
