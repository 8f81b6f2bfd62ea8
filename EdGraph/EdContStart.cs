/*
 * Lets the user pick fence region blocks and rewrites the parameter XData stored on their block
 * definitions. For each selected block reference whose definition name has the form
 * "<prefix>-<fensysAddName>", the region number is taken from the prefix. That region's stored
 * record is read through Utilities.HandlingXData.ReadRegion, and a new record is written back to
 * the definition. A Perimeter.Panels dialog is shown once, seeded with the first matching region's
 * values, and its results are applied to every matching region, while each region keeps its own
 * pillar half-width, angles and points. Each selected object is handled in its own transaction,
 * committed before the next one.
 */
using System;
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
        /// <summary>
        /// keyFinish is 0 unless the dialog returns "Завершить" as the width; in that case it is 1
        /// and the method returns at once. regionsAmount and lastAppStatus only decide which end
        /// points the last region gets.
        /// </summary>
        public static void EditRegions(string fensysAddName, string lastAppStatus, int regionsAmount, string baseScale0, out int keyFinish)
        {
            var doc = AcadApp.DocumentManager.MdiActiveDocument;
            var dataBase = doc.Database;
            var editor = doc.Editor;
            var appName = "";
            var refName = "";
            keyFinish = 0;
            var regionPanelsWidth = "";
            var regionPanelsHeight = "";
            var regionPillarSection = "";
            var regionWallThickness = "";
            var regionPillarFasteningType = "";
            var regionConcreteDepth = "";
            var regionGuardDiametr = "";
            var regionPanelName = "";
            var regionPanelsHeightAE = "";
            var regionFittingsDiametr = "";
            var regionRbChecked = 0;
            var regionRb1Checked = 0;
            var regionDoChecked = 0;
            var regionDo1Checked = 0;
            // Five-element point arrays; ReadRegion fills them by ref, and all five of each are
            // written back.
            var ptStart = new Point3d[5];
            var ptEnd = new Point3d[5];
            var ptEndToClose = new Point3d[5];
            double oldAngle = 0;
            double currentAngle = 0;
            double angleEndToClose = 0;
            // 150 is only a starting value; ReadRegion overwrites it by ref for each region.
            double halfPillar = 150;
            var blockPrefix = "p";
            // These dialog results outlive each loop pass, so every matching region after the
            // first receives the same values.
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
            var panelName = "";
            var contourOptions = new PromptSelectionOptions();
            contourOptions.MessageForAdding = "\nВыберите участки для редактирования: ";
            var contourSelect = editor.GetSelection(contourOptions);
            // String flag set to "No" after the first dialog, so the dialog appears once per call,
            // even when the first matching block is not the first selected object.
            var keyForFirstDialog = "Yes";
            if (contourSelect.Status == PromptStatus.OK)
            {
                var returnSet = contourSelect.Value;
                foreach (SelectedObject acEnt in returnSet)
                    if (acEnt != null)
                        using (var tr = dataBase.TransactionManager.StartTransaction())
                        {
                            // Opened for write, though only the block definition record is changed
                            // later.
                            var entity = tr.GetObject(acEnt.ObjectId, OpenMode.ForWrite);
                            if (entity is BlockReference reference)
                            {
                                var acBlkTblRec = (BlockTableRecord) tr.GetObject(reference.BlockTableRecord, OpenMode.ForRead);
                                refName = acBlkTblRec.Name;
                                // For example, "Reg3-A" splits into "Reg3" and "A"; names without
                                // '-' or with a different suffix are skipped.
                                var array = refName.Split('-');
                                if (array.Length > 1 && array[1] == fensysAddName)
                                {
                                    // Splitting "Reg3" on 'g' gives "Re" and "3", so t[1] is the
                                    // region number as text, used in the app name "Region3" and
                                    // later as a number.
                                    var t = array[0].Split('g');
                                    var regionNumber = t[1];
                                    appName = "Region" + regionNumber;
                                    // ReadRegion fills every region value by ref, including the
                                    // geometry that is written back as read. regionPanelName is
                                    // read here, but the panel name written below comes from the
                                    // dialog.
                                    Utilities.HandlingXData.ReadRegion(appName, refName, ref fensysAddName, ref regionPanelsWidth,
                                        ref regionPanelsHeight, ref regionPillarSection, ref regionWallThickness, ref regionPillarFasteningType, ref regionConcreteDepth,
                                        ref regionGuardDiametr, ref regionPanelsHeightAE, ref regionFittingsDiametr, ref regionPanelName, ref regionRbChecked, ref regionRb1Checked,
                                        ref regionDoChecked, ref regionDo1Checked, ref halfPillar, ref oldAngle, ref currentAngle, ref angleEndToClose,
                                        ref ptStart, ref ptEndToClose, ref ptEnd);
                                    // Keeps only the text before the first '|'; for example,
                                    // "12|x" becomes "12", and a value without '|' is unchanged.
                                    var ss = regionFittingsDiametr.Split('|');
                                    regionFittingsDiametr = ss[0];
                                    if (keyForFirstDialog == "Yes")
                                    {
                                        var panels = new Perimeter.Panels(regionPanelsWidth, regionPanelsHeight, regionPillarSection, regionWallThickness, regionPillarFasteningType,
                                            regionConcreteDepth, regionGuardDiametr, regionPanelsHeightAE, regionFittingsDiametr, baseScale0, regionRbChecked, regionRb1Checked,
                                            regionDoChecked, regionDo1Checked, 1);
                                        // Modal; the dialog's fields are read after it closes.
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
                                        // The return leaves the using block, so the transaction is
                                        // disposed without Commit. Because the dialog only appears
                                        // for the first matching region, no region has been
                                        // rewritten when this happens.
                                        if (panelsWidth == "Завершить")
                                        {
                                            keyFinish = 1;
                                            return;
                                        }
                                        // Branch order matters. With panelsWidth "2500",
                                        // rb1Checked 1 and doChecked 0, the name is "p2500SBB".
                                        // With doChecked 1 and do1Checked 0, the "Down" branch
                                        // wins before the combined ones. "SBBDown" and "PBBDown"
                                        // therefore arise only when do1Checked is non-zero.
                                        if (rb1Checked == 1 && doChecked == 0)
                                            panelName = blockPrefix + panelsWidth + "SBB";
                                        else if (rb1Checked == 2 && doChecked == 0)
                                            panelName = blockPrefix + panelsWidth + "PBB";
                                        else if (doChecked == 1 && do1Checked == 0)
                                            panelName = blockPrefix + panelsWidth + "Down";
                                        else if (rb1Checked == 1 && doChecked == 1)
                                            panelName = blockPrefix + panelsWidth + "SBBDown";
                                        else if (rb1Checked == 2 && doChecked == 1)
                                            panelName = blockPrefix + panelsWidth + "PBBDown";
                                        else
                                            panelName = blockPrefix + panelsWidth;
                                        keyForFirstDialog = "No";
                                    }


                                    // XData under a name needs a registered application record, so
                                    // the name is added once if it is missing.
                                    var acRegAppTbl = tr.GetObject(dataBase.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                                    if (!acRegAppTbl.Has(appName))
                                        using (var regAppTblRec = new RegAppTableRecord())
                                        {
                                            regAppTblRec.Name = appName;
                                            // Opens the table for write before Add; the new record
                                            // must also be registered with the transaction so that
                                            // it is saved on Commit.
                                            tr.GetObject(dataBase.RegAppTableId, OpenMode.ForWrite);
                                            acRegAppTbl.Add(regAppTblRec);
                                            tr.AddNewlyCreatedDBObject(regAppTblRec, true);
                                        }

                                    // Values are positional: the 1001 app name, then 1000 strings,
                                    // 1070 16-bit integers, 1040 reals and 1010 points. This order
                                    // is the record layout, so any change must be mirrored
                                    // wherever the record is read.
                                    using (var rb = new ResultBuffer())
                                    {
                                        rb.Add(new TypedValue(1001, appName));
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
                                        rb.Add(new TypedValue(1000, panelName));
                                        rb.Add(new TypedValue(1070, rbChecked));
                                        rb.Add(new TypedValue(1070, rb1Checked));
                                        rb.Add(new TypedValue(1070, doChecked));
                                        rb.Add(new TypedValue(1070, do1Checked));
                                        // Half-pillar and angles come straight from ReadRegion and
                                        // are stored again unchanged.
                                        rb.Add(new TypedValue(1040, halfPillar));
                                        rb.Add(new TypedValue(1040, oldAngle));
                                        rb.Add(new TypedValue(1040, currentAngle));
                                        rb.Add(new TypedValue(1040, angleEndToClose));
                                        rb.Add(new TypedValue(1010, ptStart[0]));
                                        rb.Add(new TypedValue(1010, ptStart[1]));
                                        rb.Add(new TypedValue(1010, ptStart[2]));
                                        rb.Add(new TypedValue(1010, ptStart[3]));
                                        rb.Add(new TypedValue(1010, ptStart[4]));
                                        rb.Add(new TypedValue(1010, ptEndToClose[0]));
                                        rb.Add(new TypedValue(1010, ptEndToClose[1]));
                                        rb.Add(new TypedValue(1010, ptEndToClose[2]));
                                        rb.Add(new TypedValue(1010, ptEndToClose[3]));
                                        rb.Add(new TypedValue(1010, ptEndToClose[4]));
                                        // This closes the contour. When this is the last region
                                        // (for example, regionsAmount 4 and number "4") and the
                                        // status is "Замкнуть", the five end points repeat
                                        // ptEndToClose; otherwise the stored ptEnd is used.
                                        // Convert.ToInt32 throws FormatException on non-numeric
                                        // text.
                                        if (Convert.ToInt32(regionNumber) == regionsAmount && lastAppStatus == "Замкнуть")
                                        {
                                            rb.Add(new TypedValue(1010, ptEndToClose[0]));
                                            rb.Add(new TypedValue(1010, ptEndToClose[1]));
                                            rb.Add(new TypedValue(1010, ptEndToClose[2]));
                                            rb.Add(new TypedValue(1010, ptEndToClose[3]));
                                            rb.Add(new TypedValue(1010, ptEndToClose[4]));
                                        }
                                        else
                                        {
                                            rb.Add(new TypedValue(1010, ptEnd[0]));
                                            rb.Add(new TypedValue(1010, ptEnd[1]));
                                            rb.Add(new TypedValue(1010, ptEnd[2]));
                                            rb.Add(new TypedValue(1010, ptEnd[3]));
                                            rb.Add(new TypedValue(1010, ptEnd[4]));
                                        }

                                        // Rebuilt from the number and suffix, so it names the
                                        // selected definition only when that name already used the
                                        // "Reg" prefix.
                                        refName = "Reg" + regionNumber + "-" + fensysAddName;

                                        var blockTableAdd = (BlockTable) tr.GetObject(dataBase.BlockTableId, OpenMode.ForRead);
                                        if (blockTableAdd.Has(refName))
                                        {
                                            var acBlkTblRec1 = (BlockTableRecord) tr.GetObject(blockTableAdd[refName], OpenMode.ForWrite);
                                            // Assigning XData replaces this application's XData
                                            // group on the definition record; the block reference
                                            // itself is left as it was.
                                            acBlkTblRec1.XData = rb;
                                        }
                                    }
                                }
                            }

                            // Commits once per selected object, including objects that did not
                            // match and changed nothing.
                            tr.Commit();
                        }
            }
            else
            {
                // keyFinish stays 0 in this case.
                AcadApp.ShowAlertDialog("Нет выбранных участков!");
            }
        }
    }

}
