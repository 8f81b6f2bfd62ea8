/*
 * Implements two AutoCAD commands that share one routine, Spec1, whose mode string ("Spec" or
 * "Pstn") picks the branch. Spec1 has the user pick a nested entity and finds a block reference
 * near the pick point. It reads the fence extended data from that block and each region's data
 * through Utilities.HandlingXData, then builds two vertex arrays: drawing coordinates, and
 * coordinates scaled back by the stored factor. In Spec mode, specUtils.ArrayMaker builds record
 * lists for the whole fence and for a chosen vertex range, and the results go into a
 * vertex-coordinate workbook and one sheet of a specification workbook next to the drawing. In
 * Pstn mode it draws a position leader with position numbers for one picked element. After a
 * prompt cancel, a file error or a normal finish it calls WriteFensys with the values read at the
 * start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsSystem;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Internal;
using NPOI.Util;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;


//https://forum.dwg.ru/showthread.php?t=63714
//https://help.autodesk.com/view/OARX/2018/ENU/?guid=GUID-F478B93D-3AEE-4A99-9A78-FE6076BA640D

namespace Specification
{
    /// <summary>
    /// Holds the command entry points and the Record type that specUtils uses for element lists.
    /// </summary>
    public sealed class Start
    {
        
        /// <summary>
        /// The Spec command runs the full specification export.
        /// </summary>
        [CommandMethod("Spec")]
        public static void Spec()
        {
       
        // "Spec" makes Spec1 ask for the whole perimeter and later for a vertex range.
        Spec1("Spec");
        }

        /// <summary>
        /// The Pstn1 command places a position mark for a single perimeter element.
        /// </summary>
        [CommandMethod("Pstn1")]
        public static void Pstn1()
        {
            // "Pstn" makes Spec1 call pstn.Start.pstnCall after the pick and take the
            // leader-drawing branch.
            Spec1("Pstn");
        }

        /// <summary>
        /// Does all the work for both commands; the only input is the mode string. Any value other
        /// than "Spec" or "Pstn" leaves the prompt empty and runs neither mode-specific branch for
        /// the vertex range or output.
        /// </summary>
        public static void Spec1(string application)
        {
            //Application.DocumentManager.MdiActiveDocument к активной вкладке autocad
            //doc Database-ссылка на всю базу данных текущего документа
            //ed ссылка на текущие opened document's edito
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            string lastAppStatus = "";
            string fensysAddName = "";
            int regionCount = 0; //Параметр расширенных данных - количество областей
            string fensysName = "";
            // Filled by ReadFensys together with the fence name, the status, the region count and
            // the factor.
            ResultBuffer rBuffer = new ResultBuffer();

            int posNumber = 0;
            int firstIndex = 0;
            int s = 1;
            string regionName = "";
            string regionBlockName = "";
            // Ratio between drawing units and real size; text heights and block scales are
            // multiplied by it, and exported coordinates are divided by it.
            double factor = 1;

            string panelsWidth = "";
            string panelsHeight = "";
            string pillarSection = "";
            string wallThickness = "";
            string pillarFasteningType = "";
            string concreteDepth = "";
            string guardDiametr = "";
            string panelsHeightAE = "";
            string fittingsDiametr = "";
            int rbChecked = 0;
            int rb1Checked = 0;
            int doChecked = 0;
            int do1Checked = 0;
            string panelName = "";
            // ReadRegion refills these arrays on each pass of the region loop; this method reads
            // only index 0 of ptStart and ptEnd.
            Point3d[] ptStart = new Point3d[5];
            Point3d[] ptEnd = new Point3d[5];
            Point3d[] ptEndToClose = new Point3d[5];
            double oldAngle = 0.0;
            double currentAngle = 0.0;
            double angleEndToClose = 0.0;
            // Passed by reference to ReadRegion, which may overwrite it.
            double halfPillar = 150.0;
            List<Start.Record> recordList1 = new List<Start.Record>();
            List<Start.Record> recordList2 = new List<Start.Record>();
            int pstnEndNumber = 0;
            string ent2BlockName = "";
            int isBlock = 0;
            // GetPoint and the selection-window corners work in UCS, while entity positions are in
            // world coordinates, so both the matrix and its inverse are kept.
            Matrix3d ucs = ed.CurrentUserCoordinateSystem;
            Matrix3d ucsInverse = ucs.Inverse();
            PromptNestedEntityResult entityNested;

            string message = "";
            if (application == "Spec")
            {
                message = "\nУкажите периметр: ";
            }
            else if (application == "Pstn")
            {
                message = "\nУкажите элемент периметра: ";
            }
            // Only Cancel is checked here; other statuses continue to the crossing-window search
            // around PickedPoint.
            entityNested = ed.GetNestedEntity(message);
            // Проверяем, выбран ли объект
            if (entityNested.Status == PromptStatus.Cancel)
                return;              
            if (application == "Pstn")
            {
                    // Fills pstnEndNumber, the end vertex of the chosen element, and
                    // ent2BlockName, the name of the picked block, which are used later in the
                    // Pstn branch.
                    pstn.Start.pstnCall(entityNested, ref pstnEndNumber, ref ent2BlockName);                                  
            }

            // The pick point is converted to UCS with ucsInverse before each window is built, so
            // the window is centered on the pick in the current UCS.
            Point3d pickedPoint1 = entityNested.PickedPoint;
            // выбор объекта секущей рамкой
            PromptSelectionResult selection = ed.SelectCrossingWindow(new Point3d(pickedPoint1.TransformBy(ucsInverse).X + 10.0, pickedPoint1.TransformBy(ucsInverse).Y + 10.0, 0.0), new Point3d(pickedPoint1.TransformBy(ucsInverse).X - 10.0, pickedPoint1.TransformBy(ucsInverse).Y - 10.0, 0.0));
            // условия по выбору объекта секущей рамкой при неудаче
            for (int temp2 = 2; selection.Status == PromptStatus.Error; ++temp2)
            {
                // Each retry widens the square. The half-side is 10 on the first try, then temp2 ×
                // 10: 20, 30 and so on. The attempt at temp2 = 100 has a half-side of 1000 units,
                // and the alert and return follow it.
                selection = ed.SelectCrossingWindow(new Point3d(pickedPoint1.TransformBy(ucsInverse).X + temp2 * 10, pickedPoint1.TransformBy(ucsInverse).Y + temp2 * 10, 0.0), new Point3d(pickedPoint1.TransformBy(ucsInverse).X - temp2 * 10, pickedPoint1.TransformBy(ucsInverse).Y - temp2 * 10, 0.0));
                if (temp2 >= 100)
                {
                    Application.ShowAlertDialog("Не выбран объект!");
                    return;
                }
            }

            // A status other than OK or Error skips the block test, leaves isBlock at 0 and leads
            // to the "not a block" alert.
            if (selection.Status == PromptStatus.OK)
            {
                using (Transaction transaction1 = db.TransactionManager.StartTransaction())
                {
                    ObjectId[] objectIds1 = selection.Value.GetObjectIds();
                    if (objectIds1.Length == 0)
                    {
                        Application.ShowAlertDialog("Не выбран объект!");
                        return;
                    }
                    // обекты ObjectId находятся в БД. объекты DBObject во временной памяти, в дальнейшем можно производить операции с блоком, например, вывод на печать всех атрибутов и их значений блока.
                    DBObject objectOrig = transaction1.GetObject(objectIds1[0], OpenMode.ForRead);
                    BlockTable blockTable1 = (BlockTable)transaction1.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // проверка на Block
                    BlockReference blockReference1 = objectOrig as BlockReference;
                    if (blockReference1 != null)
                        isBlock = 1;
                    // The transaction only reads, so committing changes nothing in the drawing.
                    transaction1.Commit();
                }
            }

            if (isBlock != 1)
            {
                Application.ShowAlertDialog("Выбранный объект не является блоком!");
            }
            else
            {
                // DWGTITLED is 0 for a drawing that has never been saved. The export later needs
                // DWGPREFIX, the drawing's folder, to build output paths.
                if (Convert.ToInt16(Application.GetSystemVariable("DWGTITLED")) == 0)
                {
                    Application.ShowAlertDialog("Чертеж не сохранен!\nСохраните чертеж и заново загрузите модуль \"Спецификация\".");
                    return;
                }
                // Reads the fence-level extended data from the selection. The literal checked on
                // the next line is the value ReadFensys leaves in fensysAddName when the data is
                // absent.
                Utilities.HandlingXData.ReadFensys(selection, ref fensysAddName, ref lastAppStatus, ref regionCount, ref factor, ref fensysName, ref rBuffer);
            
                if (fensysAddName == "Расширенные данные отсутствуют") return;
                
                // A fence of regionCount regions has regionCount + 1 vertices; vertex k is the end
                // of region k, and vertex 0 is the start of region 1.
                Point3d[] point3dArray1 = new Point3d[regionCount + 1];
                Point3d[] point3dArray2 = new Point3d[regionCount + 1];
                s = 1;
                int num6 = 0;
                // Regions are numbered from 1, and each one is looked up by the key "Region" + s
                // and the block name "Reg" + s + "-" + fensysAddName.
                while (s <= regionCount)
                {
                    regionName = "Region" + Convert.ToString(s);
                    regionBlockName = "Reg" + Convert.ToString(s) + "-" + fensysAddName;
                    Utilities.HandlingXData.ReadRegion(regionName, regionBlockName, ref fensysAddName, ref panelsWidth, ref panelsHeight, ref pillarSection, ref wallThickness, ref pillarFasteningType, ref concreteDepth, ref guardDiametr, ref panelsHeightAE, ref fittingsDiametr, ref panelName, ref rbChecked, ref rb1Checked, ref doChecked, ref do1Checked, ref halfPillar, ref oldAngle, ref currentAngle, ref angleEndToClose, ref ptStart, ref ptEndToClose, ref ptEnd);

                    // The explicit try/finally disposes the transaction even when an exception is
                    // thrown between start and commit.
                    Transaction transaction2 = db.TransactionManager.StartTransaction();
                    try
                    {
                        BlockTable blockTable2 = (BlockTable)transaction2.GetObject(db.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord blockTableRecord1 = (BlockTableRecord)transaction2.GetObject(blockTable2[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        LayerTable layerTable = transaction2.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                        string name1 = "Text - " + fensysAddName;
                        // num6 is set only when this run creates the text layer and is never
                        // reset, so vertex labels are drawn only on the run that creates the
                        // layer. When the layer already exists, no labels are added.
                        if (!layerTable.Has(name1))
                        {
                            using (LayerTableRecord layerTableRecord = new LayerTableRecord())
                            {
                                // ACI color 1 is applied to the new text layer.
                                layerTableRecord.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
                                layerTableRecord.Name = name1;
                                // Reopens the layer table for write before Add, since it was
                                // opened ForRead above.
                                transaction2.GetObject(db.LayerTableId, OpenMode.ForWrite);
                                layerTable.Add(layerTableRecord);
                                transaction2.AddNewlyCreatedDBObject(layerTableRecord, true);
                            }
                            num6 = 1;
                        }
                        // The first region sets both of its vertices and labels them "1" and "2".
                        // Scaled vertex: ptStart (1000, 0, 0), ptEnd (3000, 0, 0) and factor 2
                        // give point3dArray2[1] = 1000 + 2000 / 2 = (2000, 0, 0).
                        if (s == 1)
                        {
                            point3dArray1[s - 1] = ptStart[0];
                            point3dArray2[s - 1] = ptStart[0];
                            point3dArray1[s] = ptEnd[0];
                            point3dArray2[s] = new Point3d(ptStart[0].X + (ptEnd[0].X - ptStart[0].X) / factor, ptStart[0].Y + (ptEnd[0].Y - ptStart[0].Y) / factor, ptStart[0].Z + (ptEnd[0].Z - ptStart[0].Z) / factor);
                            if (num6 == 1)
                            {
                                DBText dbText1 = new DBText
                                {
                                    Height = 200.0 * factor,
                                    TextString = Convert.ToString(s),
                                    Position = point3dArray1[s - 1]
                                };
                                dbText1.Layer = name1;
                                blockTableRecord1.AppendEntity(dbText1);
                                transaction2.AddNewlyCreatedDBObject(dbText1, true);
                                DBText dbText2 = new DBText
                                {
                                    Height = 200.0 * factor,
                                    TextString = Convert.ToString(s + 1),
                                    Position = point3dArray1[s]
                                };
                                dbText2.Layer = name1;
                                blockTableRecord1.AppendEntity(dbText2);
                                transaction2.AddNewlyCreatedDBObject(dbText2, true);
                            }
                        }
                        else if (s == regionCount && lastAppStatus == "Замкнуть")
                        {
                            // In a closed fence (status "Замкнуть") the last vertex reuses vertex
                            // 0 in both arrays and gets no label, because label "1" already stands
                            // there.
                            point3dArray1[s] = point3dArray1[0];
                            point3dArray2[s] = point3dArray2[0];
                        }
                        else
                        {
                            point3dArray1[s] = ptEnd[0];
                            // The scaled vertex is measured from vertex 0, not from this region's
                            // start. With vertex 0 at (1000, 0), ptEnd at (5000, 0) and factor 2,
                            // the result is (3000, 0).
                            point3dArray2[s] = new Point3d(point3dArray1[0].X + (ptEnd[0].X - point3dArray1[0].X) / factor, point3dArray1[0].Y + (ptEnd[0].Y - point3dArray1[0].Y) / factor, point3dArray1[0].Z + (ptEnd[0].Z - point3dArray1[0].Z) / factor);
                            if (num6 == 1)
                            {
                                DBText dbText = new DBText
                                {
                                    Height = 200.0 * factor,
                                    TextString = Convert.ToString(s + 1),
                                    Position = point3dArray1[s]
                                };
                                dbText.Layer = name1;
                                blockTableRecord1.AppendEntity(dbText);
                                transaction2.AddNewlyCreatedDBObject(dbText, true);
                            }
                        }
                        transaction2.Commit();
                    }
                    finally
                    {
                        if (transaction2 != null)
                            transaction2.Dispose();
                    }
                    // s must advance after the transaction is disposed, so each region gets its
                    // own transaction.
                    ++s;
                }

                int lastVertex = 0;
                int firstVertex = 0;
                int regionsInSegment = 0;
                // Only Spec asks for a vertex range. Pstn keeps firstVertex and lastVertex at 0.
                if (application == "Spec")
                {
                    PromptIntegerOptions promptIntegerOptions = new PromptIntegerOptions("\n Введите номер начальной вершины:");                   
                    promptIntegerOptions.DefaultValue = 0;
                    PromptIntegerResult promptIntegerResult = doc.Editor.GetInteger(promptIntegerOptions);
                    // Cancelling writes the fence data back before leaving, as on the other early
                    // exits after the read.
                    if (promptIntegerResult.Status == PromptStatus.Cancel) { Utilities.HandlingXData.WriteFensys(lastAppStatus, fensysAddName, regionCount, factor); return; }
                    firstVertex = promptIntegerResult.Value;
                    // Start vertex 0 means the whole fence. With 10 regions the range is 1..11 and
                    // regionsInSegment is 10.
                    if (firstVertex == 0)
                    {
                        firstVertex = 1; lastVertex = regionCount + 1;
                        regionsInSegment = lastVertex - firstVertex;
                    }
                    else
                    {
                        promptIntegerOptions = new PromptIntegerOptions("\n Введите номер конечной вершины:");
                        promptIntegerResult = doc.Editor.GetInteger(promptIntegerOptions);
                        if (promptIntegerResult.Status == PromptStatus.Cancel) { Utilities.HandlingXData.WriteFensys(lastAppStatus, fensysAddName, regionCount, factor); return; }
                        lastVertex = promptIntegerResult.Value;
                        // End vertex 1 is read as "back to the end of the fence". With 10 regions,
                        // start 4 and end 1 give the range 4..11 and 7 regions.
                        if (lastVertex == 1)
                        {
                            lastVertex = regionCount + 1; regionsInSegment = lastVertex - firstVertex;
                        }
                        else
                        {
                            // Any other end is used as given. Start 3 and end 7 give 4 regions;
                            // nothing here checks that the end is greater than the start.
                            regionsInSegment = lastVertex - firstVertex;
                        }
                    }
                }
                // recordList1 always covers the whole fence, so posFinder gives an element the
                // same position number whatever segment or single element is exported.
                specUtils.ArrayMaker(regionCount, 1, regionCount + 1, regionCount, fensysAddName, point3dArray1, application, factor, out recordList1, out firstIndex);

                if (application == "Spec")
                {
                    // This second call overwrites firstIndex; its value is later checked for -1
                    // and written as the segment length.
                    specUtils.ArrayMaker(regionCount, firstVertex, lastVertex, regionsInSegment, fensysAddName, point3dArray1, application, factor, out recordList2, out firstIndex);
                }
                else if (application == "Pstn")
                {                
                    // Pstn builds one region, the one ending at pstnEndNumber. The firstIndex from
                    // the whole-fence call is appended to the mode string passed in.
                    specUtils.ArrayMaker(1, pstnEndNumber - 1, pstnEndNumber, 1, fensysAddName, point3dArray1, application + Convert.ToString(firstIndex), factor, out recordList2, out firstIndex);
                    posNumber = 0; string s3 = "";
                    while (posNumber < recordList2.Count)  
                    {
                        // A record name is a '|' separated string: field 0 is the element name,
                        // field 1 the full count and field 2 the shortened count. s2 holds the
                        // words of the name.
                        string[] s1 = recordList2[posNumber].name.Split('|');string[] s2 = s1[0].Split(' ');
                        // The picked block name decides which record kind to look for: "pillar300"
                        // means pillars, a name containing "ViK" means the "ВиК" kind, and
                        // anything else means panels.
                        if (ent2BlockName == "pillar300")
                        {
                            s3 = "Столб";
                        }
                        else if (ent2BlockName.Contains("ViK"))
                        {
                            s3 = "ВиК";                            
                        } else
                        {
                            s3 = "Панель";
                        }
                        // Gates ("Калитка" or a second word "ворота") match whatever block was
                        // picked.
                        if (s2[0] == s3 || s2[0] == "Калитка" || s2[1] == "ворота")
                        {
                            specUtils.posFinder(s1[0], recordList1, out firstIndex);
                            // Only the part of the name before the first comma is shown in the
                            // question.
                            s2 = s1[0].Split (',');
                            DialogResult result = MessageBox.Show($"Позиция {firstIndex}:\n" + s2[0] + ".\nПроставить?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (result == DialogResult.Yes)
                            {
                                List<int> posNumberList = new List<int>();
                                posNumberList.Add(firstIndex);
                                
                                // For panels, the position numbers of the records after the match
                                // are gathered too, skipping kits, pillars, gates and "ворота"
                                // records, so they are stacked under the first number.
                                if (s3 == "Панель")
                                {
                                    posNumber++;
                                    while (posNumber < recordList2.Count)
                                    {
                                        s1 = recordList2[posNumber].name.Split('|'); s2 = s1[0].Split(' ');
                                        if (s2[0] != "Комплект" && s2[0] != "Столб" && s2[0] != "Калитка" && s2[1] != "ворота") { specUtils.posFinder(s1[0], recordList1, out firstIndex); posNumberList.Add(firstIndex); }
                                        posNumber++;
                                    }
                                }
                                PromptPointResult pointResult = null;
                                //Сlass for creating point prompt for user
                                PromptPointOptions pointOptions = new PromptPointOptions("")
                                {
                                    // задаем текст с запросом выбора точки
                                    Message = "\nУкажите точку для простановки позиции: " 
                                };
                                //getting information from user
                                pointResult = doc.Editor.GetPoint(pointOptions);
                                // Any status other than OK leaves the record loop without drawing;
                                // the fence data is still written back after the loop.
                                if (pointResult.Status != PromptStatus.OK) break;
                                //точка на которую указал пользователь (база позиции)
                                Point3d basePositionPoint = pointResult.Value;                                
                                // Converts the UCS point returned by GetPoint into world
                                // coordinates so it can be compared with pickedPoint1.
                                basePositionPoint = basePositionPoint.TransformBy(ucs);
                                // reset prompt message
                                pointOptions.Message = null;                                
                                double num13 = 0.0;double num14 = 0.0;
                                // The shelf runs toward the side where the user clicked. With
                                // factor 1, clicking right gives a shelf to X + 350 and text at X
                                // + 43.75; clicking left gives a shelf to X − 350 and text at X −
                                // 306.25.
                                if (basePositionPoint.X - pickedPoint1.X > 0.0)
                                {
                                    num13 = 350.0 * factor;num14 = num13 / 8.0;
                                }
                                else
                                {
                                    num13 = -350.0 * factor; num14 = num13 - num13 / 8.0;
                                }

                                using (Transaction transacQQ = db.TransactionManager.StartTransaction())
                                {
                                    BlockTable btTT = (BlockTable)transacQQ.GetObject(db.BlockTableId, OpenMode.ForRead);
                                    BlockTableRecord btrTT = (BlockTableRecord)transacQQ.GetObject(btTT[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                                    LayerTable ltTT = transacQQ.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                                    string layerNameTT = "Positions - " + fensysAddName;
                                    // The positions layer is created on first use and keeps the
                                    // default color.
                                    if (!ltTT.Has(layerNameTT))
                                    {
                                        using (LayerTableRecord ltrTT = new LayerTableRecord())
                                        {
                                            ltrTT.Name = layerNameTT;
                                            transacQQ.GetObject(db.LayerTableId, OpenMode.ForWrite);
                                            ltTT.Add(ltrTT);
                                            transacQQ.AddNewlyCreatedDBObject(ltrTT, true);
                                        }
                                    }

                                    // The leader goes from the element pick point to the clicked
                                    // base point, then horizontally along the shelf. Point2d drops
                                    // Z, so the polyline lies in the XY plane.
                                    using (Autodesk.AutoCAD.DatabaseServices.Polyline polyline1 = new Autodesk.AutoCAD.DatabaseServices.Polyline())
                                    {
                                        polyline1.AddVertexAt(0, new Point2d(pickedPoint1.X, pickedPoint1.Y), 0.0, 0.0, 0.0);
                                        polyline1.AddVertexAt(1, new Point2d(basePositionPoint.X, basePositionPoint.Y), 0.0, 0.0, 0.0);
                                        polyline1.AddVertexAt(2, new Point2d(basePositionPoint.X + num13, basePositionPoint.Y), 0.0, 0.0, 0.0);
                                        polyline1.Layer = layerNameTT;
                                        btrTT.AppendEntity(polyline1);
                                        transacQQ.AddNewlyCreatedDBObject(polyline1, true); 
                                    }
                                    // проставление цифр позиций
                                    for (int co = 0; co < posNumberList.Count; co++)
                                    {
                                        // Number co sits |num13| × co below the shelf and is
                                        // raised by 30 × factor. With factor 1, the second number
                                        // (co = 1) is at base Y − 350 + 30.
                                        DBText dbText1 = new DBText
                                        {
                                            Height = 200.0 * factor,
                                            TextString = Convert.ToString(posNumberList[co]),
                                            Position = new Point3d(basePositionPoint.X + num14, basePositionPoint.Y - Math.Abs(num13) * co + 30* factor, 0.0)
                                        };
                                        dbText1.Layer = layerNameTT;
                                        btrTT.AppendEntity(dbText1);
                                        transacQQ.AddNewlyCreatedDBObject(dbText1, true);
                                        string insertBlockName = "";
                                        if (co == 0)
                                        {
                                            // The "dot" block is inserted into the drawing only if
                                            // its definition is missing, then referenced at the
                                            // element pick point.
                                            if (!btTT.Has("dot"))
                                            {
                                                Utilities.Utilities.InsertBlock("dot");
                                            }

                                            BlockTableRecord btrQQ = (BlockTableRecord)transacQQ.GetObject(btTT["dot"], OpenMode.ForWrite);
                                            BlockReference brQQ = new BlockReference(pickedPoint1, btrQQ.ObjectId);
                                            brQQ.ScaleFactors = new Scale3d(factor, factor, 1.0);
                                            brQQ.Layer = layerNameTT;
                                            btrTT.AppendEntity(brQQ);
                                            transacQQ.AddNewlyCreatedDBObject(brQQ, true);
                                        }
                                        else 
                                        {
                                            // Extra panel numbers get a side-specific block, panR
                                            // to the right and panL to the left, placed |num13| ×
                                            // co below the base point to match the text rows.
                                            if (num13 > 0.0)
                                            {
                                                insertBlockName = "panR";
                                            }
                                            else
                                            {
                                                insertBlockName = "panL";
                                            }
                                            if (!btTT.Has(insertBlockName))
                                            {
                                                Utilities.Utilities.InsertBlock (insertBlockName);
                                            }
                                            Point3d insPointQQ = new Point3d (basePositionPoint.X, basePositionPoint.Y - Math.Abs(num13)*co, 0.0);
                                            BlockTableRecord btrQQ = (BlockTableRecord)transacQQ.GetObject(btTT[insertBlockName], OpenMode.ForWrite);
                                            BlockReference brQQ = new BlockReference(insPointQQ, btrQQ.ObjectId);
                                            brQQ.ScaleFactors = new Scale3d(factor, factor, 1.0);
                                            brQQ.Layer = layerNameTT;
                                            btrTT.AppendEntity(brQQ);
                                            transacQQ.AddNewlyCreatedDBObject(brQQ, true);
                                        }
                                    }                                   
                                    transacQQ.Commit();
                                }
                            }
                            // Setting posNumber past the end stops the loop after the first
                            // matching record, whether the user answered Yes or No.
                            posNumber = recordList2.Count+1;
                        }
                        posNumber++;
                    }

                    Utilities.HandlingXData.WriteFensys(lastAppStatus, fensysAddName, regionCount, factor);
                    return;
                }                

                // A firstIndex of -1 from the segment ArrayMaker call ends the command with no
                // files written.
                if (firstIndex == -1) return;
                // Both workbooks are saved in the drawing's own folder, which is why an unsaved
                // drawing was rejected earlier.
                string pathToDWG = (string)Application.GetSystemVariable("DWGPREFIX");
                //========================================================
                XSSFWorkbook workbook1 = new XSSFWorkbook();
                // The vertex sheet has the title in row 1, headers in row 3 and data from row 4
                // onward.
                XSSFSheet ws1 = (XSSFSheet)workbook1.CreateSheet("Координаты вершин");
                //Жирный шрифт
                IFont fnt1 = workbook1.CreateFont();
                fnt1.IsBold = true;
                //Стиль 1
                XSSFCellStyle cellStyle11 = (XSSFCellStyle)workbook1.CreateCellStyle();
                cellStyle11.WrapText = true;//по словам
                cellStyle11.VerticalAlignment = VerticalAlignment.Center;
                cellStyle11.Alignment = HorizontalAlignment.Center;
                cellStyle11.SetFont(fnt1);
                //Стиль 2
                XSSFCellStyle cellStyle12 = (XSSFCellStyle)workbook1.CreateCellStyle();
                cellStyle12.WrapText = true;//по словам
                cellStyle12.VerticalAlignment = VerticalAlignment.Center;
                cellStyle12.Alignment = HorizontalAlignment.Center;
                IRow row11 = ws1.CreateRow(1);
                ICell cell1 = row11.CreateCell(0);
                cell1.SetCellValue("Координаты точек поворота монтируемого ограждения ");

                row11 = ws1.CreateRow(3);
                cell1 = row11.CreateCell(0);
                cell1.SetCellValue("Номер \nточки");
                cell1.CellStyle = cellStyle11;
                cell1.CellStyle.SetFont(fnt1);
                cell1 = row11.CreateCell(1);
                cell1.SetCellValue("X, мм");
                cell1.CellStyle = cellStyle11;
                cell1.CellStyle.SetFont(fnt1);//Cell Content
                cell1 = row11.CreateCell(2);
                cell1.SetCellValue("Y, мм");
                cell1.CellStyle = cellStyle11;
                cell1.CellStyle.SetFont(fnt1);
                int t = 0;
                int num11 = 0;
                // A closed fence exports regionCount rows because its last vertex repeats vertex
                // 0; an open fence exports all regionCount + 1 vertices.
                if (lastAppStatus == "Замкнуть")
                {
                    num11 = regionCount;
                }
                else
                {
                    num11 = regionCount + 1;
                }
                while (t < num11)
                {
                    IRow row12 = ws1.CreateRow(t + 4);
                    ICell cell2 = row12.CreateCell(0);
                    cell2.SetCellValue(t + 1);
                    cell2.CellStyle = cellStyle12;
                    cell2 = row12.CreateCell(1);
                    // Coordinates come from the factor-scaled array, rounded to whole millimetres.
                    // Convert.ToInt32 rounds halves to even, so 1234.5 becomes 1234.
                    cell2.SetCellValue(Convert.ToInt32(point3dArray2[t].X));
                    cell2.CellStyle = cellStyle12;
                    cell2 = row12.CreateCell(2);
                    cell2.SetCellValue(Convert.ToInt32(point3dArray2[t].Y));
                    cell2.CellStyle = cellStyle12;
                    ++t;

                }
                string path1 = Path.Combine(pathToDWG, $"КоординатыВершин-{fensysAddName}.xlsx");
                if (!File.Exists(path1)) { File.Delete(path1); }
                try
                {
                    // FileMode.Create overwrites any earlier file. An IOException, for instance
                    // while the file is open elsewhere, shows the alert and writes the fence data
                    // back.
                    using (FileStream fileData1 = new FileStream(path1, FileMode.Create, FileAccess.Write))
                    {
                        workbook1.Write(fileData1);
                    }
                }
                catch (IOException)
                {
                    Application.ShowAlertDialog("Ошибка: не закрыт файл координат вершин!\nЗакройте файл и повторите операцию.");
                    Utilities.HandlingXData.WriteFensys(lastAppStatus, fensysAddName, regionCount, factor);
                    return;
                }

                //================
                // Спецификация
                //================
                string path2 = Path.Combine(pathToDWG, $"Спецификация-{fensysAddName}.xlsx");               

                XSSFWorkbook workbook2;

                // An existing specification workbook is loaded so that sheets made for other
                // segments are kept; there is one sheet per vertex range.
                if (File.Exists(path2))
                {
                    
                    try
                    {
                        using (FileStream file = new FileStream(path2, FileMode.Open, FileAccess.Read))
                        {
                            workbook2 = new XSSFWorkbook(file);
                            file.Close();
                        }
                    }
                    catch (IOException)
                    {                        
                        Application.ShowAlertDialog("Ошибка: не закрыт файл спецификации!\nЗакройте файл и повторите операцию.");                        
                        Utilities.HandlingXData.WriteFensys(lastAppStatus, fensysAddName, regionCount, factor);
                        return;
                    }
                }
                else
                {
                    workbook2 = new XSSFWorkbook();
                }

                XSSFSheet ws2 = new XSSFSheet();
                // A sheet with the same range name, "Сегмент first-last", is removed and rebuilt,
                // so repeating a range replaces its sheet.
                if (workbook2.GetSheet("Сегмент " + firstVertex.ToString() + "-" + lastVertex.ToString()) != null) workbook2.RemoveSheetAt(workbook2.GetSheetIndex("Сегмент " + firstVertex.ToString() + "-" + lastVertex.ToString()));
                ws2 = (XSSFSheet)workbook2.CreateSheet("Сегмент " + firstVertex.ToString() + "-" + lastVertex.ToString());


                //Жирный шрифт
                IFont fnt2 = workbook2.CreateFont();
                fnt2.IsBold = true;
                //Стиль 1 для заголовка
                XSSFCellStyle cellStyle21 = (XSSFCellStyle)workbook2.CreateCellStyle();            
                cellStyle21.VerticalAlignment = VerticalAlignment.Center;
                cellStyle21.Alignment = HorizontalAlignment.Center;
                cellStyle21.SetFont(fnt2);

                //Стиль 2 для ячеек с переносом по словам
                XSSFCellStyle cellStyle22 = (XSSFCellStyle)workbook2.CreateCellStyle();
                cellStyle22.WrapText = true;//по словам
                cellStyle22.VerticalAlignment = VerticalAlignment.Center;
                cellStyle22.Alignment = HorizontalAlignment.Center;

                //Стиль 3 для ячеек
                XSSFCellStyle cellStyle23 = (XSSFCellStyle)workbook2.CreateCellStyle();                
                cellStyle23.VerticalAlignment = VerticalAlignment.Center;
                cellStyle23.Alignment = HorizontalAlignment.Left;

                //Стиль 4 для ячеек
                XSSFCellStyle cellStyle24 = (XSSFCellStyle)workbook2.CreateCellStyle();
                cellStyle24.VerticalAlignment = VerticalAlignment.Center;
                cellStyle24.Alignment = HorizontalAlignment.Center;
                
                //создаем шапку
                IRow row21 = ws2.CreateRow(1);
                ICell cell21 = row21.CreateCell(1);
                cell21.SetCellValue("Спецификация элементов ограждения ");
                cell21.CellStyle = cellStyle21;
                ws2.AutoSizeColumn(1, true);//на этом столбце 
                
                row21 = ws2.CreateRow(3);
                cell21 = row21.CreateCell(0);
                cell21.SetCellValue("Сегмент от точки " + firstVertex.ToString() + " до точки " + lastVertex.ToString()); // вывод "Сегмент от точки 1 до точки 48"
            
                row21 = ws2.CreateRow(4);
                cell21 = row21.CreateCell(0);
                // firstIndex still holds the value from the segment ArrayMaker call at this point;
                // the posFinder calls below overwrite it with position numbers.
                cell21.SetCellValue("Длина сегмента: " + firstIndex.ToString() + " мм");

                row21 = ws2.CreateRow(5);
                cell21 = row21.CreateCell(0);
                cell21.SetCellValue("Поз.");
                cell21.CellStyle = cellStyle21;
                cell21 = row21.CreateCell(1);
                cell21.SetCellValue("Наименование");
                cell21.CellStyle = cellStyle21;

                cell21 = row21.CreateCell(2);
                cell21.SetCellValue("Кол-во");               
                cell21.CellStyle = cellStyle21;

                cell21 = row21.CreateCell(3);
                cell21.SetCellValue("Примечание");
                cell21.CellStyle = cellStyle21;

                ws2.AutoSizeColumn(3, true);



                // t1 walks the records and t2 is the row offset from row 6. A record with full and
                // shortened counts uses rows 6 + t2 and 7 + t2 and advances t2 by 2. A record with
                // only a full count advances it by 1.
                int t1 = 0; int t2 = 0;
                //fing rows
                while (t1 < recordList2.Count)
                {
                    string[] strArray1 = recordList2[t1].name.Split('|');
                    // A full count of "0" writes no full row. If only the shortened count is
                    // nonzero, it goes to row 7 + t2 and row 6 + t2 stays empty.
                    if (strArray1[1] != "0")
                    {
                        //create row with number of composed elements
                        row21 = ws2.CreateRow(6 + t2);
                        //filling pos column ячейки с номерами позиций одного столбца
                        cell21 = row21.CreateCell(0);
                        specUtils.posFinder(strArray1[0], recordList1, out firstIndex);
                        cell21.SetCellValue(firstIndex);
                        cell21.CellStyle = cellStyle24;

                        //filling name column ячейки с именами элементов
                        cell21 = row21.CreateCell(1);
                        cell21.SetCellValue(strArray1[0]);
                        cell21.CellStyle = cellStyle23;
                        ws2.AutoSizeColumn(1, true);//автоширина по содержимому

                        // filing amount
                        cell21 = row21.CreateCell(2);
                        // Counts are parsed as Int16, so a value outside −32768..32767 or a
                        // non-numeric field throws.
                        cell21.SetCellValue(Convert.ToInt16(strArray1[1]));
                        cell21.CellStyle = cellStyle24;
                    }
                    if (strArray1[2] != "0")
                    {
                        //create row with number of shortened elements                            
                        row21 = ws2.CreateRow(7 + t2);
                        //filling pos column
                        cell21 = row21.CreateCell(0);
                        specUtils.posFinder(strArray1[0], recordList1, out firstIndex);
                        cell21.SetCellValue(firstIndex);
                        cell21.CellStyle = cellStyle24;

                        //filling name column
                        cell21 = row21.CreateCell(1);
                        cell21.SetCellValue(strArray1[0]);
                        cell21.CellStyle = cellStyle23;
                        ws2.AutoSizeColumn(1, true);

                        //filling amount column
                        cell21 = row21.CreateCell(2);
                        cell21.SetCellValue(Convert.ToInt16(strArray1[2]));
                        cell21.CellStyle = cellStyle24;
                        //filling shorteded column
                        cell21 = row21.CreateCell(3);
                        // Shortened elements get the same position number as the full ones, and
                        // only this note column tells them apart.
                        cell21.SetCellValue("Укороченная");
                        cell21.CellStyle = cellStyle23;
                        ++t2;
                    }
                    ++t1;
                    ++t2;

                }
                // This write has no IOException handler, unlike the coordinate file, so a locked
                // specification file raises an exception here.
                using (FileStream fileData2 = new FileStream(path2, FileMode.Create, FileAccess.Write))
                {
                    workbook2.Write(fileData2);
                    DialogResult result = MessageBox.Show( "Файл спецификации сгенерирован. \nОткрыть файл?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        // Opens the generated workbook through Process.Start if the user answers
                        // Yes.
                        Process.Start(path2);
                    }
                }

                // The final write of the fence data, after both workbooks are saved.
                Utilities.HandlingXData.WriteFensys(lastAppStatus, fensysAddName, regionCount, factor);
            }
        }

        /// <summary>
        /// Element entry produced by specUtils.ArrayMaker. Spec1 reads only name, a '|' separated
        /// string of element name, full count and shortened count.
        /// </summary>
        public class Record
        {
            public int idH;
            public int idW;
            public string name;

            public Record() { }
        }

    }
}
