// Правила, ветви и ошибки, на которых держатся работы плагина.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using NPOI.XSSF.UserModel;
using Xunit;

/// <summary>
/// Follows the same conventions as JobTests. Each test or scenario starts from Cad.New or
/// Cad.NewSaved.
/// </summary>
public class RuleTests
{
    // Количества BlockJig в XData участка: "диаметр|целых-укороченных-столбов"
    private static int[] Counts(string name, int region) =>
        ((string)Cad.Values(Cad.Block("Reg" + region + "-" + name).GetXDataForApplication("Region" + region))[10]).Split('|')[1].Split('-').Select(int.Parse).ToArray();

    /// <summary>
    /// Counts panels with X scale above 1, panels with X scale below 1, and pillars, in the order
    /// Counts uses, so the arrays compare directly. A panel scaled exactly 1 counts in neither.
    /// </summary>
    private static int[] Drawn(string name, int region)
    {
        var refs = Cad.Inside("Reg" + region + "-" + name);
        return new[] { refs.Count(r => r.Name == "p2500WP" && r.ScaleFactors.X > 1), refs.Count(r => r.Name == "p2500WP" && r.ScaleFactors.X < 1), refs.Count(r => r.Name == "pillar300") };
    }

    [Fact]
    public void BlockJig_CountsWholeAndShortenedPanelsAndPillarsItDraws()
    {
        Cad.New();
        string name = Cad.Fence();
        // Region 1 is 7590 mm, with 3 panels and 4 pillars. Region 2 is 5140 mm, with 2 panels and
        // 3 pillars.
        Assert.Equal(new[] { 3, 0, 4 }, Counts(name, 1));
        Assert.Equal(new[] { 2, 0, 3 }, Counts(name, 2));

        // остаток 50 мм: последняя панель участка 1 делится на две укороченные; участок 3 получает одну укороченную
        Cad.Run("EDGR", "3000,0", "GRIP", "7590,0", "", "7640,0", "GRIP", "7590,5140", "", "7590,7670", "STEV");
        Assert.Equal(new[] { 2, 2, 5 }, Counts(name, 1));
        Assert.Equal(new[] { 1, 1, 3 }, Counts(name, 3));
        // What the XData reports must match what Drawn finds in every region.
        for (int region = 1; region <= 3; region++)
            Assert.Equal(Drawn(name, region), Counts(name, region));

        // участок короче панели с остатком меньше зазора: ни панели, ни отрицательных количеств
        Cad.New();
        name = Cad.Fence();
        // Moving the last vertex to 7450,5140 leaves region 3 7590 − 7450 = 140 mm long, shorter
        // than a 2500 panel.
        Cad.Run("EDGR", "3000,0", "GRIP", "4980,5140", "", "7450,5140", "STEV");
        Assert.Equal(new[] { 0, 0, 1 }, Counts(name, 3));
        Assert.Equal(Drawn(name, 3), Counts(name, 3));
    }

    [Fact]
    public void BlockJig_AddsPillarAtStartOnlyWhereFenceTurns()
    {
        Cad.New();
        string name = Cad.Fence();
        // Region 2 starts at the corner 7590,0, and its pillar stands 80 mm along it.
        Assert.Contains(Cad.Inside("Reg2-" + name), r => r.Name == "pillar300" && r.Position == new Point3d(7590, 80, 0));

        Cad.New();
        Cad.Dialog<Perimeter.Panels>("button1");
        // Two collinear segments, 7590 and 15210 − 7590 = 7620 mm.
        Cad.Run("PRMTR", "0,0", "7590,0", "15210,0", "");
        name = Cad.Fensys().Name.Substring(7);
        // Three panels but also only three pillars.
        Assert.Equal(new[] { 3, 0, 3 }, Counts(name, 2));
        // Reads direct children only, without Inside's expansion, and finds no pillar there.
        Assert.DoesNotContain(Cad.Block("Reg2-" + name).Cast<ObjectId>().Select(Cad.Get).OfType<BlockReference>(), r => r.Name == "pillar300");
    }

    [Fact]
    public void Prmtr_ClosesFenceOnStartPoint()
    {
        Cad.New();
        Cad.Dialog<Perimeter.Panels>("button1");
        // The answer "з" in place of a point closes the fence.
        Cad.Run("PRMTR", "0,0", "7590,0", "7590,5140", "з");
        BlockReference fensys = Cad.Fensys();
        string name = fensys.Name.Substring(7);

        Assert.Equal(new object[] { "fensysXData", name, "Замкнуть", (short)3, 1.0 }, Cad.Values(fensys.GetXDataForApplication("fensysXData")));
        // Index 30 is the region's end point, which is the start point 0,0.
        Assert.Equal(new Point3d(0, 0, 0), Cad.Values(Cad.Block("Reg3-" + name).GetXDataForApplication("Region3"))[30]);
    }

    [Fact]
    public void Prmtr_UndoesLastSegmentAndContinuesFenceFromItsEnd()
    {
        Cad.New();
        Cad.Dialog<Perimeter.Panels>("button1");
        // "о" undoes the segment up to 7590,5140, and the fence continues to 7590,-5140.
        Cad.Run("PRMTR", "0,0", "7590,0", "7590,5140", "о", "7590,-5140", "");
        string name = Cad.Fensys().Name.Substring(7);
        // The pillar at 7590,-80 shows region 2 now runs downward from the corner.
        Assert.Contains(Cad.Inside("Reg2-" + name), r => r.Position == new Point3d(7590, -80, 0));

        Cad.Dialog<Perimeter.Panels>("button1");
        // Starting at the first fence's end adds to it. Fensys still finds a single fence, now
        // with three regions.
        Cad.Run("PRMTR", "7590,-5140", "4980,-5140", "");
        Assert.Equal(new[] { "Reg1-", "Reg2-", "Reg3-" }.Select(r => r + name), Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));
    }

    [Fact]
    public void Prmtr_ZoomsAroundStartPointForTheJig()
    {
        Cad.New();
        Cad.Dialog<Perimeter.Panels>("button1");
        Cad.Run("PRMTR", "2000,3000", "9590,3000", "");
        // ответ на первый запрос jig читается уже при новом виде
        Assert.Equal(new Point3d(2000, 3000, 0), Cad.Views[2]);
        // A VIEWSIZE below 50000 shows the view was zoomed, not just moved.
        Assert.True((double)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWSIZE") < 50000);
    }

    [Fact]
    public void PolylineEdit_MovesAddsAndRemovesVertexRecords()
    {
        Cad.New();
        string name = Cad.Fence();
        // "a" at vertex 7590,5140 adds a vertex at 3000,8000. This gives four regions, five
        // vertices with the new one at index 3, and a record name-4.
        Cad.Run("EDGR", "3000,0", "GRIP", "7590,5140", "a", "3000,8000");
        Assert.Equal("4", Cad.Record("fensysHandle")[3]);
        Assert.Equal(new Point3d(3000, 8000, 0), Cad.Record(name + "-0")[3]);
        Assert.Equal(5, Cad.Record(name + "-0").Length);
        Assert.Equal("Region4", Cad.Record(name + "-4")[0]);

        // "r" removes that vertex again. The count drops to "3", and index 3 is 4980,5140 again.
        Cad.Run("GRIP", "3000,8000", "r");
        Assert.Equal("3", Cad.Record("fensysHandle")[3]);
        Assert.True(new Point3d(4980, 5140, 0).DistanceTo((Point3d)Cad.Record(name + "-0")[3]) < 1e-6);
        // The record name-4 stays but is empty. Record would return null for an absent key, and
        // Assert.Empty fails on null.
        Assert.Empty(Cad.Record(name + "-4"));
    }

    [Fact]
    public void Spec_SumsOnlyRegionsOfSegmentAndRefusesVerticesOutsideFence()
    {
        string dir = Cad.NewSaved();
        string name = Cad.Fence();
        Cad.Message(DialogResult.No);
        // Vertices 2 and 3 span region 2 only, 5140 mm.
        Cad.Run("SPEC", "3000,0", "2", "3");

        string path = Path.Combine(dir, "Спецификация-" + name + ".xlsx");
        var sheet = new XSSFWorkbook(path).GetSheet("Сегмент 2-3");
        Assert.Equal("Длина сегмента: 5140 мм", sheet.GetRow(4).GetCell(0).StringCellValue);
        // The quantities come from region 2 alone.
        Assert.Equal(new[] { 2.0, 2, 3 }, Enumerable.Range(6, 3).Select(i => sheet.GetRow(i).GetCell(2).NumericCellValue));
        // позиции - по порядку записей всего забора
        Assert.Equal(new[] { 1.0, 2, 3 }, Enumerable.Range(6, 3).Select(i => sheet.GetRow(i).GetCell(0).NumericCellValue));

        // The write time proves the refused SPEC leaves the workbook untouched.
        DateTime written = File.GetLastWriteTimeUtc(path);
        string output = Cad.Run("SPEC", "3000,0", "3", "7");
        Assert.Contains("Вершины 3 и 7 не образуют сегмент ограждения!", output);
        Assert.Equal(written, File.GetLastWriteTimeUtc(path));
    }

    [Fact]
    public void HarmlessMistakes_AreAnsweredByMessages()
    {
        Cad.New();
        // Empty space at 50000,50000 gets this message even before any fence exists.
        Assert.Contains("Выбранный объект не является блоком!", Cad.Run("EDGR", "50000,50000"));
        Cad.Fence();
        // Cad.New opened a drawing without a file name, and SPEC needs a saved one.
        Assert.Contains("Чертеж не сохранен!", Cad.Run("SPEC", "3000,0"));

        Cad.NewSaved();
        string name = Cad.Fence();
        // On a fresh fence CHRB reports an empty buffer. In the job test, SPEC ran first.
        Assert.Contains("Result Buffer текущего участка пуст!", Cad.Run("CHRB", "3000,0"));
        Assert.Contains("Не выбран объект!", Cad.Run("SPEC", "50000,50000"));
        Cad.Run("EDGR", "3000,0");
        // After EDGR the fence is a polyline, so SPEC and PSTN reject the pick.
        Assert.Contains("Выбранный объект не является блоком!", Cad.Run("SPEC", "3000,0"));
        Assert.Contains("Выбранный объект не является блоком!", Cad.Run("PSTN", "3000,0"));

        Cad.New();
        Cad.Dialog<Perimeter.Panels>("button1");
        Cad.Message(DialogResult.OK);
        // 1000 mm is shorter than a 2500 panel. The message is answered OK.
        Cad.Run("PRMTR", "0,0", "1000,0");
        Assert.Contains(Cad.Shown, s => s.Contains("Указанная длина участка \nменьше длины панели!"));
        // The fence block holds no region.
        Assert.Empty(Cad.Inside(Cad.Fensys().Name));
    }

    [Fact]
    public void Finish_InDialogsLeavesDrawingAsItWas()
    {
        Cad.New();
        Cad.Dialog<Perimeter.Panels>("button2");
        Cad.Run("PRMTR", "0,0");
        Assert.Empty(Cad.Inside(Cad.Fensys().Name));

        Cad.New();
        string name = Cad.Fence();
        // button2 leaves the three regions as they were.
        Cad.Dialog<ViK.vikChoise>("button2");
        Cad.Run("GATE", "3000,0");
        Assert.Equal(new[] { 1, 2, 3 }.Select(i => "Reg" + i + "-" + name), Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));
    }

    [Fact]
    public void Gate_RefusesPointThatIsNotEndOfRegion()
    {
        Cad.New();
        string name = Cad.Fence();
        Cad.Dialog<ViK.vikChoise>("button1");
        // 3000,500 lies off the fence.
        string output = Cad.Run("GATE", "3000,0", "3000,500");
        Assert.Contains("Указанная точка не является одним из концов участка!", output);
        Assert.Equal(new[] { 1, 2, 3 }.Select(i => "Reg" + i + "-" + name), Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));

        // точка на линии участка: совпадает с концом только по Y
        Cad.Dialog<ViK.vikChoise>("button1");
        Assert.Contains("Указанная точка не является одним из концов участка!", Cad.Run("GATE", "3000,0", "3000,0"));
        Assert.Equal(new[] { 1, 2, 3 }.Select(i => "Reg" + i + "-" + name), Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));
    }

    [Fact]
    public void Gate_LeavesFenceWholeOnEscOrOrdinaryBlock()
    {
        Cad.New();
        string name = Cad.Fence();
        var regions = new[] { 1, 2, 3 }.Select(i => "Reg" + i + "-" + name).ToList();
        Cad.Dialog<ViK.vikChoise>("button1");
        // "esc" is given at the second prompt, and in the next run at the third. Neither run
        // changes the regions.
        Cad.Run("GATE", "3000,0", "esc");
        Assert.Equal(regions, Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));
        Cad.Dialog<ViK.vikChoise>("button1");
        Cad.Run("GATE", "3000,0", "0,0", "esc");
        Assert.Equal(regions, Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));

        // обычный блок без "-" в имени на линии забора
        using (Transaction tr = Cad.Db.TransactionManager.StartTransaction())
        {
            // A plain pillar300 reference is put right on the fence line at 3000,0, where GATE's
            // pick then lands.
            var modelSpace = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(Cad.Db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
            modelSpace.AppendEntity(new BlockReference(new Point3d(3000, 0, 0), Cad.Block("pillar300").ObjectId));
            tr.Commit();
        }
        Cad.Dialog<ViK.vikChoise>("button1");
        Assert.Contains("Выбранный объект не является блоком!", Cad.Run("GATE", "3000,0"));
        Assert.Equal(regions, Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));
    }

    [Fact]
    public void Dialogs_RefuseMissingChoices()
    {
        Cad.New();
        // The placeholder text is rejected. OK answers the message, and button2 answers the dialog
        // that is still open, through Cad's re-answer on a later Idle.
        Cad.Dialog<Perimeter.Panels>("button1", f => Cad.Control<ComboBox>(f, "comboBox1").Text = "Ширина панели");
        Cad.Message(DialogResult.OK);
        Cad.Dialog<Perimeter.Panels>("button2");
        Cad.Run("PRMTR", "0,0");
        Assert.Contains(Cad.Shown, s => s.Contains("Не выбрано значение: Ширина панели!"));

        Cad.New();
        Cad.Fence();
        // radioButton2 is checked without a mounting type being chosen.
        Cad.Dialog<ViK.vikChoise>("button1", f => Cad.Control<RadioButton>(f, "radioButton2").Checked = true);
        Cad.Message(DialogResult.OK);
        Cad.Dialog<ViK.vikChoise>("button2");
        Cad.Run("GATE", "3000,0");
        Assert.Contains(Cad.Shown, s => s.Contains("Не выбран Тип Крепления Столба!"));
    }

    [Fact]
    public void Pstn_NumbersPanelTogetherWithItsAdditionalGuardPanel()
    {
        Cad.NewSaved();
        // checkBox1 and comboBoxes 7 to 9 make the panels p2500DownWP.
        Cad.Dialog<Perimeter.Panels>("button1", f =>
        {
            Cad.Control<CheckBox>(f, "checkBox1").Checked = true;
            Cad.Control<ComboBox>(f, "comboBox7").Text = "500";
            Cad.Control<ComboBox>(f, "comboBox8").Text = "1000";
            Cad.Control<ComboBox>(f, "comboBox9").Text = "10";
        });
        Cad.Run("PRMTR", "0,0", "7590,0", "");
        string name = Cad.Fensys().Name.Substring(7);
        Assert.Equal(3, Cad.Inside("Reg1-" + name).Count(r => r.Name == "p2500DownWP"));

        Cad.Message(DialogResult.Yes);
        // One pick gives marks 1 and 2, with the blocks dot and panR.
        Cad.Run("PSTN", "3000,0", "4000,-1000");
        var marks = Cad.ModelSpace.Where(e => e.Layer == "Positions - " + name).ToList();
        Assert.Equal(new[] { "1", "2" }, marks.OfType<DBText>().Select(t => t.TextString));
        Assert.Equal(new[] { "dot", "panR" }, marks.OfType<BlockReference>().Select(r => r.Name));
    }

    [Fact]
    public void Addf_ReadsMainRegionWithTwoDigitNumber()
    {
        Cad.New();
        Cad.Dialog<Perimeter.Panels>("button1");
        // девять участков по оси X и десятый вверх
        Cad.Run(new[] { "PRMTR" }.Concat(Enumerable.Range(0, 10).Select(i => i * 2600 + ",0")).Concat(new[] { "23400,5140", "" }).ToArray());
        string main = Cad.Fensys().Name.Substring(7);
        Cad.Dialog<Perimeter.Panels>("button1");
        Cad.Run("PRMTR", "0,20000", "5060,20000", "");
        string attached = Cad.ModelSpace.OfType<BlockReference>().Select(r => r.Name).Single(n => n != "FENSYS-" + main).Substring(7);

        // 1250 along region 10's local X, mapped to world through its nested reference with the
        // empty name.
        Point3d pick = new Point3d(1250, 0, 0).TransformBy(Cad.Inside("Reg10-" + main).First(r => r.Name == "").BlockTransform);
        // Invariant formatting keeps '.' as the decimal separator in any culture.
        Cad.Run("ADDF", "0,20000", FormattableString.Invariant($"{pick.X},{pick.Y}"), FormattableString.Invariant($"{pick.X + 500},{pick.Y}"));

        // присоединённый забор отходит поперёк участка 10 (почти вертикального), а не участка 1
        Point3d start = (Point3d)Cad.Values(Cad.Block("Reg1-" + attached).GetXDataForApplication("Region1"))[20];
        // The start lies 70 mm from the pick and more than 60 mm further in X, which is across the
        // near-vertical region 10.
        Assert.Equal(70, start.DistanceTo(pick), 3);
        Assert.True(start.X - pick.X > 60);
    }

    [Fact]
    public void CheckDist_AllowsForCornerPillarOnlyWhereFenceTurns()
    {
        Cad.New();
        Cad.Dialog<Perimeter.Panels>("button1");
        // Two collinear segments, 7590 and 7800 mm, then a turn up to 15390,5140.
        Cad.Run("PRMTR", "0,0", "7590,0", "15390,0", "15390,5140", "");
        string name = Cad.Fensys().Name.Substring(7);
        Cad.Run("EDGR", "3000,0", "GRIP", "15180,0", "", "15390,0");
        var output = new StringWriter();
        AcadHost.Host.Out = output;
        EdGraph.RegionRecordManager.CheckDist("Завершить", name, 3);

        // средний участок 7800 мм продолжает первый по прямой: остаток 300 мм не меньше допустимых 260 мм
        Assert.DoesNotContain("Участок 2", output.ToString());
    }

    [Fact]
    public void Edgr_ErasesVertexNumbersLayerOfSpecification()
    {
        Cad.NewSaved();
        string name = Cad.Fence();
        Cad.Message(DialogResult.No);
        Cad.Run("SPEC", "3000,0", "0", "EDGR", "3000,0");

        Assert.DoesNotContain(Cad.ModelSpace, e => e.Layer == "Text - " + name);
        // The layer itself is removed, not just its texts.
        Assert.False(((LayerTable)Cad.Get(Cad.Db.LayerTableId)).Has("Text - " + name));
        Assert.Single(Cad.ModelSpace.OfType<Polyline>());
    }

    [Fact]
    public void Spec_AnswersOpenCoordinatesWorkbookAndKeepsFence()
    {
        string dir = Cad.NewSaved();
        string name = Cad.Fence();
        // книгу держит открытой программа электронных таблиц
        using (new FileStream(Path.Combine(dir, "КоординатыВершин-" + name + ".xlsx"), FileMode.Create, FileAccess.Write, FileShare.None))
            Assert.Contains("Ошибка: не закрыт файл координат вершин!", Cad.Run("SPEC", "3000,0", "0"));
        // After the failure the three regions are still separate references.
        Assert.Equal(new[] { 1, 2, 3 }.Select(i => "Reg" + i + "-" + name), Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));
    }

    [Fact]
    public void Ribbon_RebuildsTabOnceOnThemeChange()
    {
        Cad.New();
        string build = Cad.Run("FLITE");
        string output = Cad.Run("RLITE", "COLORTHEME", "1");
        Cad.Run("COLORTHEME", "0");
        // обработчик прежнего вызова снят: вкладка строится заново один раз
        int Builds(string text) => text.Split(new[] { "PresentationFramework" }, StringSplitOptions.None).Length - 1;
        // The first build is compared with the builds after COLORTHEME. A higher count would mean
        // an earlier handler still fires.
        Assert.Equal(Builds(build), Builds(output.Substring(output.IndexOf("COLORTHEME"))));
    }
}
