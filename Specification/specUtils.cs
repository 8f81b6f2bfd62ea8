/*
 * Builds the bill of materials for the fence regions between two vertices, and finds an item's row
 * in that bill. ArrayMaker, in "Spec" mode, first checks the vertex range and sums the polyline
 * length of the segment scaled by factor. For each region it reads the stored region data through
 * Utilities.HandlingXData.ReadRegion and turns it into named items with whole and shortened
 * counts, merging items with equal names and keeping their first-seen order. posFinder then looks
 * up the 1-based row of an item name in the records that ArrayMaker produced.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Specification
{
    public sealed class specUtils
    {
        // Состав участков сегмента от вершины firstVertex до вершины lastVertex.
        // Запись: "наименование|кол-во целых|кол-во укороченных"; value - длина сегмента в мм (для "Spec"), -1 - нет такого сегмента
        public static void ArrayMaker(int regionCount, int firstVertex, int lastVertex, int regionsInSegment, string fensysName,
            Point3d[] vertices, string application, double factor, out List<Start.Record> records, out int value)
        {
            records = new List<Start.Record>();
            value = 0;
            if (application == "Spec")
            {
                // Vertex numbers are 1-based and a fence of regionCount regions has regionCount +
                // 1 vertices, so lastVertex may equal regionCount + 1.
                if (firstVertex < 1 || lastVertex > regionCount + 1 || regionsInSegment < 1)
                {
                    Application.ShowAlertDialog("Вершины " + firstVertex + " и " + lastVertex + " не образуют сегмент ограждения!\n" +
                        "Номера вершин ограждения: от 1 до " + (regionCount + 1) + ".");
                    value = -1;
                    return;
                }
                double length = 0;
                // Region i runs from vertices[i - 1] to vertices[i]; e.g. vertices 2 to 4 sum the
                // distances v[1]–v[2] and v[2]–v[3].
                for (int i = firstVertex; i < lastVertex; i++) length += vertices[i - 1].DistanceTo(vertices[i]);
                // Convert.ToInt32 rounds to the nearest integer, with a .5 going to the even one:
                // 2500.5 gives 2500.
                value = Convert.ToInt32(length / factor);
            }

            List<string> names = new List<string>();
            Dictionary<string, int[]> counts = new Dictionary<string, int[]>();
            // Items are counted in a dictionary but listed through names, which keeps the order of
            // first appearance; slot 0 counts whole items, slot 1 shortened ones.
            void Add(string name, int whole, int shortened)
            {
                if (!counts.ContainsKey(name)) { names.Add(name); counts[name] = new int[2]; }
                counts[name][0] += whole;
                counts[name][1] += shortened;
            }

            // Declared once outside the loop and passed by ref, so anything ReadRegion leaves
            // untouched carries over from the previous region.
            string fensysAddName = "", panelsWidth = "", panelsHeight = "", pillarSection = "", wallThickness = "", pillarFasteningType = "",
                concreteDepth = "", guardDiametr = "", panelsHeightAE = "", fittingsDiametr = "", panelName = "";
            int rbChecked = 0, rb1Checked = 0, doChecked = 0, do1Checked = 0;
            double halfPillar = 0, oldAngle = 0, currentAngle = 0, angleEndToClose = 0;
            Point3d[] ptStart = new Point3d[5], ptEndToClose = new Point3d[5], ptEnd = new Point3d[5];
            for (int region = firstVertex; region < lastVertex; region++)
            {
                Utilities.HandlingXData.ReadRegion("Region" + region, "Reg" + region + "-" + fensysName, ref fensysAddName, ref panelsWidth, ref panelsHeight,
                    ref pillarSection, ref wallThickness, ref pillarFasteningType, ref concreteDepth, ref guardDiametr, ref panelsHeightAE, ref fittingsDiametr,
                    ref panelName, ref rbChecked, ref rb1Checked, ref doChecked, ref do1Checked, ref halfPillar, ref oldAngle, ref currentAngle,
                    ref angleEndToClose, ref ptStart, ref ptEndToClose, ref ptEnd);
                // A gate region: its fields hold gate attributes instead of panel data, and it
                // adds one whole item and no panels or pillars.
                if (fittingsDiametr == "ViK")
                {
                    // ВиК: тип, заполнение, крепление, замок, привод, ширина, высота, ПББ
                    Add(panelsWidth + " " + panelsHeight + " " + concreteDepth + "x" + guardDiametr + ", " + pillarSection
                        + (wallThickness != "" ? ", замок " + wallThickness : "") + (pillarFasteningType != "" ? ", привод " + pillarFasteningType : "")
                        + (panelsHeightAE != "" ? ", ПББ " + panelsHeightAE : ""), 1, 0);
                    continue;
                }
                // Количества BlockJig: "диаметр|целых-укороченных-столбов"
                string[] subList = fittingsDiametr.Split('|');
                string[] amount = (subList.Length > 1 ? subList[1] : "0-0-0").Split('-');
                int whole = Convert.ToInt32(amount[0]), shortened = Convert.ToInt32(amount[1]), pillars = Convert.ToInt32(amount[2]);
                Add("Панель " + panelsWidth + "x" + panelsHeight + (rb1Checked == 1 ? ", СББ" : rb1Checked == 2 ? ", ПББ" : ""), whole, shortened);
                if (doChecked == 1)
                    Add("Панель ДО " + panelsWidth + "x" + panelsHeightAE + ", ограждение " + guardDiametr + ", арматура " + subList[0], whole, shortened);
                // One fastening kit per panel of either kind, counted in the whole column.
                Add("Комплект крепления панели, столб " + pillarSection, whole + shortened, 0);
                Add("Столб " + pillarSection + "x" + wallThickness + ", " + pillarFasteningType + ", бетонирование " + concreteDepth + " мм", pillars, 0);
            }
            // Each record is "name|whole|shortened", the format posFinder splits on.
            foreach (string name in names)
                records.Add(new Start.Record { name = name + "|" + counts[name][0] + "|" + counts[name][1] });
        }

        // Номер позиции (с 1) записи с наименованием name
        public static void posFinder(string name, List<Start.Record> records, out int position)
        {
            // Compares only the text before the first "|"; a name not found gives FindIndex -1, so
            // position 0.
            position = records.FindIndex(r => r.name.Split('|')[0] == name) + 1;
        }
    }
}
