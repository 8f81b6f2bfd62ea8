using System;
using System.Resources;
using System.Windows;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Ed = Autodesk.AutoCAD.EditorInput.Editor;
using Exception = System.Exception;
using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using RegAppTable = Autodesk.AutoCAD.DatabaseServices.RegAppTable;
using RegAppTableRecord = Autodesk.AutoCAD.DatabaseServices.RegAppTableRecord;
using ResultBuffer = Autodesk.AutoCAD.DatabaseServices.ResultBuffer;
#pragma warning disable 618

namespace EdGraph
{
    public sealed class EdContStart
    {
        public static void EditRegions(string fensysAddName, string lastAppStatus, int regionsAmount, string baseScale0, out int keyFinish)
        {
            var resourceManager = new ResourceManager(typeof(Start));
            var doc = AcadApp.DocumentManager.MdiActiveDocument;
            var dataBase = doc.Database;
            var editor = doc.Editor;
            var fensysName = "";
            var refName = "";
            keyFinish = 0;
            var fensysName2 = "";
            var groundType = "";
            var ringType = "";
            var underFensys = "";
            var forTechWork = "";
            var formOfGround = "";
            var basis = "";
            var fensysRate = "";
            var waterCanalR = "";
            var waterCanalO = "";
            var regionRbChecked = 0;
            var regionRb1Checked = 0;
            var regionDoChecked = 0;
            var regionDo1Checked = 0;
            var points15 = new Point3d[5];
            var points02 = new Point3d[5];
            var newStartPoint = new Point3d[5];
            var newEndPoint = new Point3d[5];
            double panelHeight = 0;
            double panelWidth = 0;
            double panelHeightAe = 0;
            double groundSag = 150;
            var currentLayer = "p";
            var panelsWidth = "";
            var panelsHeight = "";
            var pillarSection = "";
            var wallThickness = "";
            var pillarFasteningType = "";
            var concreteDepth = "";
            var guardDiametr = "";
            var panelsHeightAe = "";
            var fittingsDiametr = "";
            var rbChecked = 0;
            var rb1Checked = 0;
            var doChecked = 0;
            var do1Checked = 0;
            var notAddStatus = "";
            var contourOptions = new PromptSelectionOptions();
            contourOptions.MessageForAdding = "\nВыберите участки для редактирования: ";
            var contourSelect = editor.GetSelection(contourOptions);
            var keyForFirstDialog = "Yes";
            if (contourSelect.Status == PromptStatus.OK)
            {
                var returnSet = contourSelect.Value;
                foreach (SelectedObject acEnt in returnSet)
                    if (acEnt != null)
                        using (var tr = dataBase.TransactionManager.StartTransaction())
                        {
                            var entity = tr.GetObject(acEnt.ObjectId, OpenMode.ForWrite);
                            if (entity is BlockReference reference)
                            {
                                var acBlkTblRec = (BlockTableRecord) tr.GetObject(reference.BlockTableRecord, OpenMode.ForRead);
                                refName = acBlkTblRec.Name;
                                var array = refName.Split('-');
                                if (array.Length > 1 && array[1] == fensysAddName)
                                {
                                    var t = array[0].Split('g');
                                    var regType = t[1];
                                    fensysName = "Region" + regType;
                                    Utilities.HandlingXData.ReadRegion(fensysName, refName, ref fensysAddName, ref fensysName2,
                                        ref groundType, ref ringType, ref underFensys, ref forTechWork, ref formOfGround,
                                        ref basis, ref waterCanalR, ref waterCanalO, ref fensysRate, ref regionRbChecked, ref regionRb1Checked,
                                        ref regionDoChecked, ref regionDo1Checked, ref groundSag, ref panelHeight, ref panelWidth, ref panelHeightAe,
                                        ref points15, ref newEndPoint, ref points02);
                                    var ss = waterCanalO.Split('|');
                                    waterCanalO = ss[0];
                                    if (keyForFirstDialog == "Yes")
                                    {
                                        var panels = new Perimeter.Panels(fensysName2, groundType, ringType, underFensys, forTechWork,
                                            formOfGround, basis, waterCanalR, waterCanalO, baseScale0, regionRbChecked, regionRb1Checked,
                                            regionDoChecked, regionDo1Checked, 1);
                                        panels.ShowDialog();
                                        baseScale0 = panels.baseScale;
                                        panelsWidth = panels.panelsWidth;
                                        panelsHeight = panels.panelsHeight;
                                        pillarSection = panels.pillarSection;
                                        wallThickness = panels.wallThickness;
                                        pillarFasteningType = panels.pillarFasteningType;
                                        concreteDepth = panels.concreteDepth;
                                        guardDiametr = panels.guardDiametr;
                                        panelsHeightAe = panels.panelsHeightAE;
                                        fittingsDiametr = panels.fittingsDiametr;
                                        rbChecked = panels.rbChecked;
                                        rb1Checked = panels.rb1Checked;
                                        doChecked = panels.doChecked;
                                        do1Checked = panels.do1Checked;
                                        if (panelsWidth == "Завершить")
                                        {
                                            keyFinish = 1;
                                            return;
                                        }
                                        var width = Convert.ToInt32(panelsWidth);
                                        var depth = pillarSection.Split('x')[1];
                                        var turn = Convert.ToInt32(depth) / 2;
                                        var widthWithPillar = Convert.ToString(width + turn);
                                        if (rb1Checked == 1 && doChecked == 0)
                                            notAddStatus = currentLayer + panelsWidth + "SBB";
                                        else if (rb1Checked == 2 && doChecked == 0)
                                            notAddStatus = currentLayer + panelsWidth + "PBB";
                                        else if (doChecked == 1 && do1Checked == 0)
                                            notAddStatus = currentLayer + panelsWidth + "Down";
                                        else if (rb1Checked == 1 && doChecked == 1)
                                            notAddStatus = currentLayer + panelsWidth + "SBBDown";
                                        else if (rb1Checked == 2 && doChecked == 1)
                                            notAddStatus = currentLayer + panelsWidth + "PBBDown";
                                        else
                                            notAddStatus = currentLayer + panelsWidth;
                                        keyForFirstDialog = "No";
                                    }


                                    var acRegAppTbl = tr.GetObject(dataBase.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                                    if (!acRegAppTbl.Has(fensysName))
                                        using (var regAppTblRec = new RegAppTableRecord())
                                        {
                                            regAppTblRec.Name = fensysName;
                                            tr.GetObject(dataBase.RegAppTableId, OpenMode.ForWrite);
                                            acRegAppTbl.Add(regAppTblRec);
                                            tr.AddNewlyCreatedDBObject(regAppTblRec, true);
                                        }

                                    using (var rb = new ResultBuffer())
                                    {
                                        rb.Add(new TypedValue(1001, fensysName));
                                        rb.Add(new TypedValue(1000, fensysAddName));
                                        rb.Add(new TypedValue(1000, panelsWidth));
                                        rb.Add(new TypedValue(1000, panelsHeight));
                                        rb.Add(new TypedValue(1000, pillarSection));
                                        rb.Add(new TypedValue(1000, wallThickness));
                                        rb.Add(new TypedValue(1000, pillarFasteningType));
                                        rb.Add(new TypedValue(1000, concreteDepth));
                                        rb.Add(new TypedValue(1000, guardDiametr));
                                        rb.Add(new TypedValue(1000, panelsHeightAe));
                                        rb.Add(new TypedValue(1000, fittingsDiametr));
                                        rb.Add(new TypedValue(1000, notAddStatus));
                                        rb.Add(new TypedValue(1070, rbChecked));
                                        rb.Add(new TypedValue(1070, rb1Checked));
                                        rb.Add(new TypedValue(1070, doChecked));
                                        rb.Add(new TypedValue(1070, do1Checked));
                                        rb.Add(new TypedValue(1040, groundSag));
                                        rb.Add(new TypedValue(1040, panelHeight));
                                        rb.Add(new TypedValue(1040, panelWidth));
                                        rb.Add(new TypedValue(1040, panelHeightAe));
                                        rb.Add(new TypedValue(1010, points15[0]));
                                        rb.Add(new TypedValue(1010, points15[1]));
                                        rb.Add(new TypedValue(1010, points15[2]));
                                        rb.Add(new TypedValue(1010, points15[3]));
                                        rb.Add(new TypedValue(1010, points15[4]));
                                        rb.Add(new TypedValue(1010, newEndPoint[0]));
                                        rb.Add(new TypedValue(1010, newEndPoint[1]));
                                        rb.Add(new TypedValue(1010, newEndPoint[2]));
                                        rb.Add(new TypedValue(1010, newEndPoint[3]));
                                        rb.Add(new TypedValue(1010, newEndPoint[4]));
                                        if (Convert.ToInt32(regType) == regionsAmount && lastAppStatus == "Замкнуть")
                                        {
                                            rb.Add(new TypedValue(1010, newEndPoint[0]));
                                            rb.Add(new TypedValue(1010, newEndPoint[1]));
                                            rb.Add(new TypedValue(1010, newEndPoint[2]));
                                            rb.Add(new TypedValue(1010, newEndPoint[3]));
                                            rb.Add(new TypedValue(1010, newEndPoint[4]));
                                        }
                                        else
                                        {
                                            rb.Add(new TypedValue(1010, points02[0]));
                                            rb.Add(new TypedValue(1010, points02[1]));
                                            rb.Add(new TypedValue(1010, points02[2]));
                                            rb.Add(new TypedValue(1010, points02[3]));
                                            rb.Add(new TypedValue(1010, points02[4]));
                                        }

                                        refName = "Reg" + regType + "-" + fensysAddName;

                                        var blockTableAdd = (BlockTable) tr.GetObject(dataBase.BlockTableId, OpenMode.ForRead);
                                        if (blockTableAdd.Has(refName))
                                        {
                                            var acBlkTblRec1 = (BlockTableRecord) tr.GetObject(blockTableAdd[refName], OpenMode.ForWrite);
                                            acBlkTblRec1.XData = rb;
                                        }
                                    }
                                }
                            }

                            tr.Commit();
                        }
            }
            else
            {
                AcadApp.ShowAlertDialog("Нет выбранных участков!");
            }
        }
    }

}
