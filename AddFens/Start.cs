/*
 * Attaches one fence system to a region of another in the drawing by moving the first system's
 * region blocks beside a picked point. AddF first rebuilds a chain of points for the system being
 * added from each region's XData. It then prompts for a point on the target system and reads that
 * system and the picked region through HandlingXData. Next it asks which side to attach on and,
 * from the target region's angle and a scaled offset, computes one displacement. It shifts the
 * chain by that displacement, rewrites each region's XData with the shifted first start and end
 * points, and moves that region's block references by the same vector; both systems' summary data
 * are written back at the end.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.ComponentModel;
using Autodesk.AutoCAD.Windows;
using Utilities;


namespace AddFens
{
    /// <summary>
    /// Holds only the static entry point AddF and keeps no state between calls.
    /// </summary>
    public sealed class Start
    {
        
        /// <summary>
        /// Moves the system named fensysAddName, whose status and region count arrive as
        /// lastAppStatus and regionsAmount, so that its reference point ptStart1 lands beside a
        /// picked region of another system. oldSysVar is the OSMODE value restored after the first
        /// pick. The method returns early without moving anything when a prompt is cancelled or the
        /// pick does not hit a block reference.
        /// </summary>
        public static void AddF(int oldSysVar, string fensysAddName, string lastAppStatus, int regionsAmount, string fensysName, ResultBuffer rb0,
                                Point3d ptStart1)
        {
            // начало программы

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // curUCS turns picked UCS points into world points; its inverse turns them back into
            // the UCS X and Y used for the selection windows.
            Matrix3d curUCS = ed.CurrentUserCoordinateSystem;
            Matrix3d curUCSinv = curUCS.Inverse();


            // выбор объекта, к которому будет производиться присоединение

            Point3d ptStart;
            Point3d ptStart2;
            int isBlock = 0;
            double Dscale = 1;

            PromptPointResult pPtRes = null;
            PromptPointOptions pPtOpts = new PromptPointOptions("");
            PromptSelectionResult pSelRes = null;

            string appStatus3Old = "";
            string fensysAddNameOld = "";
            string fensysNameNew = "";
            string fensysRegNameOld = "";
            string fensysAppStat2 = "";
            string AppStatusNew = "";

            int regionsAmountOld = 0;
            int regionsAmountNew = 0;
            string fensysRegNameOld1 = "";

            ResultBuffer fensysRB = null;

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

            // Five points per array match the five 1010 entries per array that are written back
            // for each region.
            Point3d[] Ptstart = new Point3d[5];
            Point3d[] ptEnd = new Point3d[5];
            Point3d[] ptEndToClose = new Point3d[5];

            double oldAngle = 0;
            double currentAngle = 0;
            double currentAngleOther = 0;
            double angleEndToClose = 0;
            // These are defaults only: ReadRegion may overwrite halfPillar, and fensysHeigh of 70
            // becomes the offset from the picked point once it is multiplied by the target's
            // scale.
            double halfPillar = 150;
            double fensysHeigh = 70;

            // Keep the added system's original name, status and count, because the ReadRegion
            // calls take fensysAddName by ref and may change it.
            fensysAddNameOld = fensysAddName;
            fensysAppStat2 = lastAppStatus;
            regionsAmountOld = regionsAmount;

            Point3d[] Ptreg = new Point3d[0];

            // Ptreg holds region 1's start plus one end per region read. Closed ('Замкнуть'): the
            // length is regionsAmount, so regionsAmount - 1 regions are read; for example, 4 gives
            // 4 points from regions 1-3. Open: the length is regionsAmount + 1; for example, 4
            // gives 5 points from regions 1-4.
            if (fensysAppStat2 == "Замкнуть")
            {
                Ptreg = new Point3d[regionsAmountOld];
            }
            else
            {
                Ptreg = new Point3d[regionsAmountOld + 1];
            }

            // чтение координат обрабатываемого объекта

            for (int i = 0; i < Ptreg.Length - 1; i++)
            {
                // These are the XData app name and block name for region i+1; for example, i = 1
                // with name F gives 'Region2' and 'Reg2-F'.
                fensysRegNameOld = "Region" + System.Convert.ToString(i + 1);

                fensysRegNameOld1 = "Reg" + System.Convert.ToString(i + 1) + "-" + fensysAddNameOld;

                HandlingXData.ReadRegion(fensysRegNameOld, fensysRegNameOld1,
                                    ref fensysAddName, ref panelsWidth, ref panelsHeight, ref pillarSection, ref wallThickness, ref pillarFasteningType,
                                    ref concreteDepth, ref guardDiametr, ref panelsHeightAE, ref fittingsDiametr, ref panelName,
                                    ref rbChecked, ref rb1Checked, ref doChecked, ref do1Checked,
                                    ref halfPillar, ref oldAngle, ref currentAngle, ref angleEndToClose,
                                    ref Ptstart, ref ptEndToClose, ref ptEnd);

                // Region 1 contributes both its start and its end, while each later region adds
                // only its end, taken from element 0 of the arrays ReadRegion returns.
                if (i == 0)
                {
                    Ptreg[i] = Ptstart[0];
                    Ptreg[i + 1] = ptEnd[0];
                }
                else
                {
                    Ptreg[i + 1] = ptEnd[0];
                }
            }

            // выбор точки присоединения на обрабатываемом объекте

            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", 512 + 1 + 2);
            // OSMODE was just set to 515, which combines endpoint (1), midpoint (2) and nearest
            // (512) snaps for this one pick.
            pPtOpts.Message = "\nУкажите точку присоединения на основном объекте: ";

            pPtRes = doc.Editor.GetPoint(pPtOpts);
            ptStart = pPtRes.Value;
            ptStart = ptStart.TransformBy(curUCS); // реальная точка
            pPtOpts.Message = null;

            // OSMODE is restored before the cancel check, so a cancelled pick still gets the
            // user's snap setting back.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", oldSysVar);

            if (pPtRes.Status == PromptStatus.Cancel) return;

            // This crossing window extends 2 drawing units each way around the picked point, in
            // its UCS X and Y at Z 0, so it catches the object under the snap.
            pSelRes = ed.SelectCrossingWindow(new Point3d(ptStart.TransformBy(curUCSinv).X + 2, ptStart.TransformBy(curUCSinv).Y + 2, 0),
                                              new Point3d(ptStart.TransformBy(curUCSinv).X - 2, ptStart.TransformBy(curUCSinv).Y - 2, 0));

            // проверка, выбран ли блок ФДС

            if (pSelRes.Status == PromptStatus.OK)
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    ObjectId[] objectIds = pSelRes.Value.GetObjectIds();
                    if (objectIds.Length == 0)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Не выбран объект!");
                        return;
                    }
                    // Only the first object found is tested; isBlock stays 0 for anything that is
                    // not a block reference, which ends the command below.
                    DBObject obj = tr.GetObject(objectIds[0], OpenMode.ForWrite);
                    
                    BlockReference blkRef = obj as BlockReference;
                    
                    if (blkRef != null)
                    {
                        isBlock = 1;
                    }
                    else
                    {
                        isBlock = 0;
                    }

                    tr.Commit();
                }
            }
            else
            {
                return;
            }
            if (isBlock != 1)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Выбранный объект не является блоком!");
                return;
            }

            // чтение данных обрабатываемого участка ФДС

            HandlingXData.ReadFensys(pSelRes, ref fensysNameNew, ref AppStatusNew, ref regionsAmountNew, ref Dscale, ref appStatus3Old, ref fensysRB);
            // fensysHeigh is the attach offset: 70 at scale 1, or 140 when Dscale is 2.
            fensysHeigh = fensysHeigh * Dscale;

            // выбор участка ФДС для присоединения

            pSelRes = ed.SelectCrossingWindow(new Point3d(ptStart.TransformBy(curUCSinv).X + 2, ptStart.TransformBy(curUCSinv).Y + 2, 0),
                                              new Point3d(ptStart.TransformBy(curUCSinv).X - 2, ptStart.TransformBy(curUCSinv).Y - 2, 0));

            // проверка, выбран ли блок ФДС

            string fensysOtherIndex = "";
            if (pSelRes.Status == PromptStatus.OK)
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    ObjectId[] objectIds = pSelRes.Value.GetObjectIds();
                    if (objectIds.Length == 0)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Не выбран объект!");
                        return;
                    }
                    DBObject obj = tr.GetObject(objectIds[0], OpenMode.ForWrite);
                  
                    BlockReference blkRef = obj as BlockReference;

                    if (blkRef != null)
                    {
                        isBlock = 1;
                        // This takes the text before the first '-' and drops three characters, so
                        // 'Reg2-F' yields '2'; if that first part is shorter than three
                        // characters, Remove throws.
                        fensysOtherIndex = blkRef.Name.Split('-')[0].Remove(0, 3);
                    }
                    else
                    {
                        isBlock = 0;
                    }

                    tr.Commit();
                }
            }
            if (isBlock == 1)
            {
                fensysRegNameOld = "Region" + fensysOtherIndex;

                fensysRegNameOld1 = "Reg" + fensysOtherIndex + "-" + fensysNameNew;

                // Reads the picked region of the target system; only currentAngleOther is kept
                // apart, because the other fields are reread per region below.
                HandlingXData.ReadRegion(fensysRegNameOld, fensysRegNameOld1,
                                    ref fensysNameNew, ref panelsWidth, ref panelsHeight, ref pillarSection, ref wallThickness, ref pillarFasteningType,
                                    ref concreteDepth, ref guardDiametr, ref panelsHeightAE, ref fittingsDiametr, ref panelName,
                                    ref rbChecked, ref rb1Checked, ref doChecked, ref do1Checked,
                                    ref halfPillar, ref oldAngle, ref currentAngleOther, ref angleEndToClose,
                                    ref Ptstart, ref ptEndToClose, ref ptEnd);
            }
            else
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Выбранный объект не является блоком!");
                return;
            }


            // выбор точки для ориентации

            pPtOpts.Message = "\nУкажите с какой стороны участка произвести присоединение: ";

            pPtRes = doc.Editor.GetPoint(pPtOpts);
            ptStart2 = pPtRes.Value;
            ptStart2 = ptStart2.TransformBy(curUCS); // реальная точка
            pPtOpts.Message = null;

            if (pPtRes.Status == PromptStatus.Cancel)
            {
                // Cancelling here writes back only the target system's data and moves nothing.
                HandlingXData.WriteFensys(AppStatusNew, fensysNameNew, regionsAmountNew, Dscale);

                return;
            }

            // определение угла поворота присоединяемого участка ФДС

            Vector3d vec1 = ptStart.GetVectorTo(new Point3d(ptStart.X + 10, ptStart.Y, ptStart.Z));
            Vector3d vec2 = ptStart.GetVectorTo(ptStart2);
            // ang1 is the direction from the attach point toward the side point. Together with the
            // next line it runs from 0 to 2π counterclockwise from +X; for example, a point
            // straight below gives 3π/2.
            double ang1 = vec2.GetAngleTo(vec1, vec2);

            // Тот случай, когда вторая точка выбрана по часовой стрелке от первой
            if (ptStart2.Y < ptStart.Y) ang1 = 2 * Math.PI - ang1;

            double ang2 = 0;

            // Chooses the normal of the target region on the side the user picked. With
            // currentAngleOther 0, a point above (ang1 π/2) gives ang2 π/2, while a point below
            // (3π/2, a difference over π) gives -π/2.
            if ((ang1 - currentAngleOther) < 0 || ((ang1 - currentAngleOther) > Math.PI))
            {
                ang2 = currentAngleOther - Math.PI / 2;
            }
            else
            {
                ang2 = currentAngleOther + Math.PI / 2;
            }


            // определение координат первой точки для присоединяемого участка

            Vector3d vecY = ptStart.GetVectorTo(new Point3d(ptStart.X, ptStart.Y, ptStart.Z + 10));
            // ptStart3 starts fensysHeigh along +X from ptStart and is then rotated by ang2 about
            // vecY, which points along +Z through ptStart. For example, 70 units at ang2 π/2 gives
            // ptStart + (0, 70, 0).
            Point3d ptStart3 = new Point3d(ptStart.X + fensysHeigh, ptStart.Y, ptStart.Z);
 
            ptStart3 = ptStart3.TransformBy(Matrix3d.Rotation(ang2, vecY, ptStart));
            // One displacement carries the added system's reference point ptStart1 onto ptStart3;
            // the same vector moves the chain points and the region block references below.
            Vector3d displ = ptStart1.GetVectorTo(ptStart3);

            // изменение координат присоединяемого участка

            for (int i = 0; i < Ptreg.Length; i++)
            {
                // Shifts every chain point, including region 1's start, by the same vector, so the
                // chain keeps its shape.
                Ptreg[i] = Ptreg[i].TransformBy(Matrix3d.Displacement(displ));
            }

            // изменение координат существующих участков в ФДС

            for (int i = 0; i < Ptreg.Length - 1; i++)
            {
                // Rereads each region of the added system so that all of its other XData fields
                // are kept, then swaps in the shifted points.
                fensysRegNameOld = "Region" + System.Convert.ToString(i + 1);

                fensysRegNameOld1 = "Reg" + System.Convert.ToString(i + 1) + "-" + fensysAddNameOld;

                HandlingXData.ReadRegion(fensysRegNameOld, fensysRegNameOld1,
                                    ref fensysAddName, ref panelsWidth, ref panelsHeight, ref pillarSection, ref wallThickness, ref pillarFasteningType,
                                    ref concreteDepth, ref guardDiametr, ref panelsHeightAE, ref fittingsDiametr, ref panelName,
                                    ref rbChecked, ref rb1Checked, ref doChecked, ref do1Checked,
                                    ref halfPillar, ref oldAngle, ref currentAngle, ref angleEndToClose,
                                    ref Ptstart, ref ptEndToClose, ref ptEnd);

                if (i == 0)
                {
                    // Only element 0 of Ptstart and ptEnd is replaced; elements 1-4 and all of
                    // ptEndToClose are written back as read.
                    Ptstart[0] = Ptreg[i];
                    ptEnd[0] = Ptreg[i + 1];
                }
                else
                {
                    ptEnd[0] = Ptreg[i + 1];
                }
                // Атрибуты границ по регионам
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Regions whose panelsHeight is 'BARS' or 'FENCE' store their XData under the
                    // app name with the '-ViK' suffix, for example 'Region3-ViK'.
                    if ((panelsHeight == "BARS") || (panelsHeight == "FENCE"))
                    {
                        fensysRegNameOld = "Region" + System.Convert.ToString(i + 1) + "-ViK";
                    }
                    else
                    {
                        fensysRegNameOld = "Region" + System.Convert.ToString(i + 1);
                    }

                    // проверка на наличие в таблице приложений записи

                    RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;

                    // XData can be attached only under a registered application name, so a missing
                    // name is added to the RegAppTable first; the GetObject call inside upgrades
                    // the open table to write.
                    if (!rat.Has(fensysRegNameOld))
                    {
                        using (RegAppTableRecord ratr = new RegAppTableRecord())
                        {
                            ratr.Name = fensysRegNameOld;

                            tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                            rat.Add(ratr);
                            tr.AddNewlyCreatedDBObject(ratr, true);
                        }
                    }

                    using (ResultBuffer rb = new ResultBuffer())
                    {
                        // The layout is one 1001 app name, eleven 1000 strings, four 1070 16-bit
                        // integers, four 1040 reals, then fifteen 1010 points, in the same field
                        // order as they were read.
                        rb.Add(new TypedValue(1001, fensysRegNameOld));
                        rb.Add(new TypedValue(1000, fensysAddName));
                        rb.Add(new TypedValue(1000, panelsWidth));
                        rb.Add(new TypedValue(1000, panelsHeight));
                        rb.Add(new TypedValue(1000, pillarSection));
                        rb.Add(new TypedValue(1000, wallThickness));
                        rb.Add(new TypedValue(1000, pillarFasteningType));
                        rb.Add(new TypedValue(1000, concreteDepth));
                        rb.Add(new TypedValue(1000, guardDiametr));
                        rb.Add(new TypedValue(1000, panelsHeightAE));
                        rb.Add(new TypedValue(1000, fittingsDiametr));
                        rb.Add(new TypedValue(1000, panelName));
                        rb.Add(new TypedValue(1070, rbChecked));
                        rb.Add(new TypedValue(1070, rb1Checked));
                        rb.Add(new TypedValue(1070, doChecked));
                        rb.Add(new TypedValue(1070, do1Checked));
                        rb.Add(new TypedValue(1040, halfPillar));
                        rb.Add(new TypedValue(1040, oldAngle));
                        rb.Add(new TypedValue(1040, currentAngle));
                        rb.Add(new TypedValue(1040, angleEndToClose));
                        rb.Add(new TypedValue(1010, Ptstart[0]));
                        rb.Add(new TypedValue(1010, Ptstart[1]));
                        rb.Add(new TypedValue(1010, Ptstart[2]));
                        rb.Add(new TypedValue(1010, Ptstart[3]));
                        rb.Add(new TypedValue(1010, Ptstart[4]));
                        rb.Add(new TypedValue(1010, ptEndToClose[0]));
                        rb.Add(new TypedValue(1010, ptEndToClose[1]));
                        rb.Add(new TypedValue(1010, ptEndToClose[2]));
                        rb.Add(new TypedValue(1010, ptEndToClose[3]));
                        rb.Add(new TypedValue(1010, ptEndToClose[4]));

                        // For a closed system the last group repeats ptEndToClose instead of
                        // ptEnd, so the shifted ptEnd[0] is not stored there.
                        if (fensysAppStat2 == "Замкнуть")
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
                        // The block name uses fensysAddName as last returned by ReadRegion, not
                        // the saved original.
                        fensysRegNameOld1 = "Reg" + System.Convert.ToString(i + 1) + "-" + fensysAddName;

                        BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                        // When no block record with that name exists, the XData is dropped and
                        // nothing is moved for this region.
                        if (bt.Has(fensysRegNameOld1))
                        {
                            BlockTableRecord btr = (BlockTableRecord)tr.GetObject(bt[fensysRegNameOld1], OpenMode.ForWrite);
                            // Setting XData replaces the data stored under this app name on the
                            // block definition.
                            btr.XData = rb;

                            // GetBlockReferenceIds(false, true) also returns nested references;
                            // each one is shifted by displ and flagged so its graphics redraw.
                            foreach (ObjectId id in btr.GetBlockReferenceIds(false, true))
                            {
                                BlockReference br = tr.GetObject(id, OpenMode.ForWrite) as BlockReference;
                                br.TransformBy(Matrix3d.Displacement(displ));
                                br.RecordGraphicsModified(true);
                            }
                        }
                    }
                    tr.Commit();
                }
            }

            // Both systems' summary data are written back, the added one with its original status,
            // name and count.
            HandlingXData.WriteFensys(fensysAppStat2, fensysAddNameOld, regionsAmountOld, Dscale);
            HandlingXData.WriteFensys(AppStatusNew, fensysNameNew, regionsAmountNew, Dscale);
        }
    }
}
