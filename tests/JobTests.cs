// По одному тесту на работу плагина: команда по имени, ответы из сценария, окна — как их заполнил бы пользователь.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using NPOI.XSSF.UserModel;
using Xunit;

/// <summary>
/// Every test starts with Cad.New or Cad.NewSaved, which also clears answers and logs left by an
/// earlier test.
/// </summary>
public class JobTests
{
    [Fact]
    public void Prmtr_DrawsRegionBlocksAndGroupsThemAsOneFensys()
    {
        Cad.New();
        string name = Cad.Fence();

        BlockReference fensys = Cad.Fensys();
        // Besides the app name, fence name and mode "Завершить", the XData holds short 3,
        // alongside the three regions checked next, and 1.0.
        Assert.Equal(new object[] { "fensysXData", name, "Завершить", (short)3, 1.0 }, Cad.Values(fensys.GetXDataForApplication("fensysXData")));
        Assert.Equal(new[] { "Reg1-" + name, "Reg2-" + name, "Reg3-" + name }, Cad.Inside(fensys.Name).Select(r => r.Name));
        var reg1 = Cad.Inside("Reg1-" + name);
        // 7590 mm holds three 2500 mm panels (7500), and the four pillars are one more than the
        // panels.
        Assert.Equal(3, reg1.Count(r => r.Name == "p2500WP"));
        Assert.Equal(4, reg1.Count(r => r.Name == "pillar300"));
        object[] xdata = Cad.Values(Cad.Block("Reg1-" + name).GetXDataForApplication("Region1"));
        // Values 2 and 3 are 2500 and 2030, the size the specification test expects in its "Панель
        // 2500x2030" row. Index 11 holds "p2500".
        Assert.Equal(new object[] { "Region1", name, "2500", "2030", "60x60" }, xdata.Take(5));
        Assert.Equal("p2500", xdata[11]);
    }

    [Fact]
    public void Edgr_ReplacesRegionsWithPolylineAndRecordsItsVertices()
    {
        Cad.New();
        string name = Cad.Fence();
        // 3000,0 lies on the first segment, so it picks the fence.
        Cad.Run("EDGR", "3000,0");

        Polyline pl = Cad.ModelSpace.OfType<Polyline>().Single();
        // The polyline replaces every block reference.
        Assert.Empty(Cad.ModelSpace.OfType<BlockReference>());
        var vertices = new[] { new Point3d(0, 0, 0), new Point3d(7590, 0, 0), new Point3d(7590, 5140, 0), new Point3d(4980, 5140, 0) };
        Assert.Equal(vertices.Length, pl.NumberOfVertices);
        Assert.All(vertices.Select((v, i) => v.DistanceTo(pl.GetPoint3dAt(i))), d => Assert.True(d < 1e-6));
        // Record name-0 holds the vertex points in order, compared within 1e-6.
        Assert.All(vertices.Select((v, i) => v.DistanceTo((Point3d)Cad.Record(name + "-0")[i])), d => Assert.True(d < 1e-6));
        // In the fensysHandle record the region count is the string "3", and the polyline's handle
        // is stored as a string.
        Assert.Equal(new object[] { "FENSYS-" + name, name, "Завершить", "3", pl.Handle.ToString(), "1" }, Cad.Record("fensysHandle"));
        Assert.Equal("Region2", Cad.Record(name + "-2")[0]);

        // Moves the third vertex from 7590,5140 to 7590,7670. The assertion then checks that
        // record name-0 follows the edit at index 2.
        Cad.Run("GRIP", "7590,5140", "", "7590,7670");
        Assert.Equal(new Point3d(7590, 7670, 0), Cad.Record(name + "-0")[2]);
    }

    [Fact]
    public void Stev_RebuildsFenceAlongEditedPolyline()
    {
        Cad.New();
        string name = Cad.Fence();
        // The same edit lengthens segment 2 from 5140 to 7670 mm before STEV runs.
        Cad.Run("EDGR", "3000,0", "GRIP", "7590,5140", "", "7590,7670");
        Polyline edited = Cad.ModelSpace.OfType<Polyline>().Single();
        Cad.Run("STEV");

        Assert.Empty(Cad.ModelSpace.OfType<Polyline>());
        // STEV снимает с полилинии обработчик правки, подписанный EDGR
        Assert.Null(typeof(DBObject).GetField("Modified", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(edited));
        Assert.Equal(new[] { "Reg1-" + name, "Reg2-" + name, "Reg3-" + name }, Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));
        // второй участок стал длиннее на одну панель, третий начинается в перенесённой вершине
        Assert.Equal(3, Cad.Inside("Reg2-" + name).Count(r => r.Name == "p2500WP"));
        Assert.Contains(Cad.Inside("Reg3-" + name), r => r.Name == "pillar300" && r.Position.DistanceTo(new Point3d(4980, 5140, 0)) < 1e-6);
    }

    [Fact]
    public void Edco_GivesChosenRegionsNewParametersAndRebuildsThem()
    {
        Cad.New();
        string name = Cad.Fence();
        // Only the panel width in comboBox1 is changed, to 2000.
        Cad.Dialog<Perimeter.Panels>("button1", f => Cad.Control<ComboBox>(f, "comboBox1").Text = "2000");
        // Both picks lie on region 1, so region 2 keeps its 2500 width, as the last assertion
        // checks.
        Cad.Run("EDCO", "3000,0", "3000,0", "");

        // Index 2 of the region XData is the panel width, stored as text.
        Assert.Equal("2000", Cad.Values(Cad.Block("Reg1-" + name).GetXDataForApplication("Region1"))[2]);
        Assert.Contains(Cad.Inside("Reg1-" + name), r => r.Name == "p2000WP");
        Assert.DoesNotContain(Cad.Inside("Reg1-" + name), r => r.Name == "p2500WP");
        Assert.Equal("2500", Cad.Values(Cad.Block("Reg2-" + name).GetXDataForApplication("Region2"))[2]);
    }

    [Fact]
    public void Addf_MovesAttachedFenceOntoMainOne()
    {
        Cad.New();
        string main = Cad.Fence();
        Cad.Dialog<Perimeter.Panels>("button1");
        // A second fence with one 5060 mm segment, 20000 mm above the main one.
        Cad.Run("PRMTR", "0,20000", "5060,20000", "");
        // Substring(7) removes "FENSYS-", which is seven characters long.
        string attached = Cad.ModelSpace.OfType<BlockReference>().Select(r => r.Name).Single(n => n != "FENSYS-" + main).Substring(7);

        Cad.Run("ADDF", "0,20000", "3000,0", "3000,-500");

        var fences = Cad.ModelSpace.OfType<BlockReference>().ToList();
        // OrderBy on a bool puts false first, so the main fence sorts first whatever the model
        // space order is.
        Assert.Equal(new[] { "FENSYS-" + main, "FENSYS-" + attached }, fences.Select(r => r.Name).OrderBy(n => n != "FENSYS-" + main));
        Assert.All(fences, r => Assert.NotNull(r.GetXDataForApplication("fensysXData")));
        // присоединённый забор начинается у основного, на 70 мм в сторону указанной точки
        object[] xdata = Cad.Values(Cad.Block("Reg1-" + attached).GetXDataForApplication("Region1"));
        // Index 20 of the region XData is the start point. 3000,-70 lies 70 mm from the pick
        // 3000,0 toward 3000,-500.
        Assert.Equal(new Point3d(3000, -70, 0), xdata[20]);
        Assert.Contains(Cad.Inside("Reg1-" + attached), r => r.Name == "pillar300" && r.Position == new Point3d(3000, -70, 0));
    }

    [Fact]
    public void Gate_SplitsRegionAndPutsWicketAtDistanceFromPillar()
    {
        Cad.New();
        string name = Cad.Fence();
        Cad.Dialog<ViK.vikChoise>("button1");
        // The wicket goes 1000 mm from the pillar at 0,0, along region 1.
        Cad.Run("GATE", "3000,0", "0,0", "1000", "3000,500");

        // The three regions become five, and the wicket stands alone in Reg2.
        Assert.Equal(Enumerable.Range(1, 5).Select(i => "Reg" + i + "-" + name), Cad.Inside(Cad.Fensys().Name).Select(r => r.Name));
        BlockReference wicket = Cad.Inside("Reg2-" + name).Single();
        Assert.Equal("kViK", wicket.Name);
        Assert.Equal(new Point3d(1000, 0, 0), wicket.Position);
        // у калитки по умолчанию врезной замок; отмеченный, но недоступный ручной привод не записывается
        Assert.Equal(new object[] { "Region2-ViK", name, "Калитка", "FENCE", "Под бетонирование", "Врезной", "", "1100", "2000" },
            Cad.Values(Cad.Block("Reg2-" + name).GetXDataForApplication("Region2-ViK")).Take(9));
        // Region 1 now ends at the wicket with a pillar at 1000,0.
        Assert.Contains(Cad.Inside("Reg1-" + name), r => r.Name == "pillar300" && r.Position == new Point3d(1000, 0, 0));
    }

    [Fact]
    public void Spec_WritesVertexCoordinatesAndSpecificationBesideDrawing()
    {
        // The saved drawing's folder is where SPEC writes its workbooks.
        string dir = Cad.NewSaved();
        string name = Cad.Fence();
        // The MessageBox that SPEC raises is answered No.
        Cad.Message(DialogResult.No);
        Cad.Run("SPEC", "3000,0", "0");

        Assert.Equal(new[] { "1", "2", "3", "4" }, Cad.ModelSpace.OfType<DBText>().Where(t => t.Layer == "Text - " + name).Select(t => t.TextString));
        // NPOI counts rows and cells from zero.
        using (var coordinates = new XSSFWorkbook(Path.Combine(dir, "КоординатыВершин-" + name + ".xlsx")))
            Assert.Equal(7590, coordinates.GetSheetAt(0).GetRow(5).GetCell(1).NumericCellValue);
        // The sheet is named after vertices 1 to 4, which is the whole fence.
        var sheet = new XSSFWorkbook(Path.Combine(dir, "Спецификация-" + name + ".xlsx")).GetSheet("Сегмент 1-4");
        var rows = Enumerable.Range(6, 3).Select(i => sheet.GetRow(i)).ToList();
        var regions = Enumerable.Range(1, 3).SelectMany(i => Cad.Inside("Reg" + i + "-" + name)).ToList();
        Assert.Equal("Панель 2500x2030", rows[0].GetCell(1).StringCellValue);
        // Each quantity must equal the references actually drawn in all three regions.
        Assert.Equal(regions.Count(r => r.Name == "p2500WP"), rows[0].GetCell(2).NumericCellValue);
        Assert.StartsWith("Столб 60x60x1.5", rows[2].GetCell(1).StringCellValue);
        Assert.Equal(regions.Count(r => r.Name == "pillar300"), rows[2].GetCell(2).NumericCellValue);
        // 15340 = 7590 + 5140 + 2610.
        Assert.Equal("Длина сегмента: 15340 мм", sheet.GetRow(4).GetCell(0).StringCellValue);
    }

    [Fact]
    public void Pstn_DrawsLeaderWithPositionOfPickedPanelOrPillar()
    {
        Cad.NewSaved();
        string name = Cad.Fence();
        Cad.Message(DialogResult.Yes);
        // One Yes for each PSTN run.
        Cad.Message(DialogResult.Yes);
        // First a panel at 3000,0 with its leader ending at 3000,-1000, then the corner pillar at
        // 7590,-30.
        Cad.Run("PSTN", "3000,0", "3000,-1000", "PSTN", "7590,-30", "8000,-1000");

        // номера позиций - как в спецификации: панель, комплект крепления, столб
        Assert.Contains("Позиция 1:\nПанель 2500x2030.", Cad.Shown.First(s => s.Contains("Проставить?")));
        Assert.Contains("Позиция 3:\nСтолб 60x60x1.5.", Cad.Shown.Last(s => s.Contains("Проставить?")));
        var marks = Cad.ModelSpace.Where(e => e.Layer == "Positions - " + name).ToList();
        Polyline leader = marks.OfType<Polyline>().First();
        Assert.Equal(new Point3d(3000, 0, 0), leader.GetPoint3dAt(0));
        Assert.Equal(new Point3d(3000, -1000, 0), leader.GetPoint3dAt(1));
        // Only positions 1 and 3 are picked, so no mark 2 exists.
        Assert.Equal(new[] { "1", "3" }, marks.OfType<DBText>().Select(t => t.TextString));
        Assert.Equal(new[] { "dot", "dot" }, marks.OfType<BlockReference>().Select(r => r.Name));
    }

    [Fact]
    public void Pcen_SetsObjectSnapToCenter()
    {
        Cad.New();
        string output = Cad.Run("PCEN", "OSMODE", "");
        // OSMODE comes back as a short, so the expected value is cast.
        Assert.Equal((short)1024, Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("OSMODE"));
        Assert.Contains("<1024>", output);
    }

    [Fact]
    public void Chrb_PrintsParametersAndPointsOfPickedRegion()
    {
        Cad.NewSaved();
        string name = Cad.Fence();
        // отказ SPEC оставляет участки забора отдельными вставками
        string output = Cad.Run("SPEC", "3000,0", "3", "7", "CHRB", "3000,0");

        // Skips the echoed pick and the line after it, then keeps 35 lines. Lines are split on
        // '\n' alone.
        string[] lines = output.Substring(output.IndexOf("Укажите участок: 3000,0")).Split('\n').Skip(2).Take(35).ToArray();
        Assert.Equal(new[] { "Region1", name, "2500", "2030" }, lines.Take(4));
        Assert.Equal("(0,0,0)", lines[20]);
        Assert.Equal("(7590,0,0)", lines[30]);
    }

    [Fact]
    public void CheckDist_WarnsOfClosingPanelNarrowerThanAllowed()
    {
        Cad.New();
        string name = Cad.Fence();
        // EDGR writes the region records shown in the EDGR test.
        Cad.Run("EDGR", "3000,0");
        var output = new StringWriter();
        // Host.Out is set by hand, because CheckDist is called directly rather than through Run.
        AcadHost.Host.Out = output;
        EdGraph.RegionRecordManager.CheckDist("Завершить", name, 3);

        // 7590 − 3 × 2500 = 90 mm for the closing panel.
        Assert.Contains("Участок 1: длина 7590 мм;\n** Ширина панелей: 2500 мм;\n** Ширина замыкающей панели: 90 мм;", output.ToString());
        Assert.DoesNotContain("Участок 2", output.ToString());
    }

    [Fact]
    public void NewUcs_SetsUcsOfActiveViewport()
    {
        Cad.New();
        var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
        // Origin 100,200 and a turn of π/2 point local X along world Y, so 10,0 maps to 100,210.
        // Compared to 6 decimals.
        Utilities.HandlingXData.NewUCS(new Point3d(100, 200, 0), Math.PI / 2, "UCS");
        Point3d p = new Point3d(10, 0, 0).TransformBy(ed.CurrentUserCoordinateSystem);
        Assert.Equal(100, p.X, 6);
        Assert.Equal(210, p.Y, 6);

        // A zero angle at the origin brings back the identity transform.
        Utilities.HandlingXData.NewUCS(new Point3d(), 0, "WCS");
        Assert.Equal(new Point3d(10, 0, 0), new Point3d(10, 0, 0).TransformBy(ed.CurrentUserCoordinateSystem));
    }
}
