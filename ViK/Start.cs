/*
 * Inserts a gate or wicket into an existing fence section of the active AutoCAD drawing. The user
 * picks the gate settings in the vikChoise dialog. The code then finds the section's block under
 * ptStart0 and loads that section's data, and the previous section's data, through
 * Utilities.HandlingXData.ReadRegion. The user picks one end of the section and types a distance.
 * From these the code works out two insertion points along the section and stores the gate as an
 * Xrecord in the drawing's named objects dictionary. Results go back through the ref parameters,
 * and keyFinish = 1 tells the caller the command was cancelled or failed.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;


namespace ViK
{
    public sealed class Start
    {
        /// <summary>
        /// ptStart0 is expected in WCS; it is mapped into UCS for the block selection.
        /// baseScale0dbl turns millimetre values into drawing units. fensysAddName must match the
        /// suffix after '-' in the section block's name. Outputs: region is the section number as
        /// text, and regionToAdd is 2 or 3. ptToAdd1 and ptToAdd2 are the gate's two insertion
        /// points. k1SVikToReg is the fraction of the section length at which the gate starts.
        /// </summary>
        public static void ViK(string fensysAddName, Point3d ptStart0, double baseScale0dbl,
        ref string region, ref int regionToAdd, ref Point3d ptToAdd1, ref Point3d ptToAdd2, ref double k1SVikToReg, ref int keyFinish)
        {
            string regionKey = "";
            string regionName = "";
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
            Point3d[] pts = new Point3d[5];
            Point3d[] ptEndToClose = new Point3d[5];
            Point3d[] ptRem3 = new Point3d[5];
            Point3d ptRem1 = new Point3d();
            double oldAngle = 0;
            double currentAngle = 0;
            double angleEndToClose = 0;
            // Default half pillar size; ReadRegion overwrites it when a section is read.
            double halfPillar = 150;
            // All ref outputs are reset first, so an early return leaves zero/empty defaults. The
            // exception is region, which may already be filled when a later prompt is cancelled.
            region = "";
            regionToAdd = 0;
            ptToAdd1 = new Point3d(0, 0, 0);
            ptToAdd2 = new Point3d(0, 0, 0);
            k1SVikToReg = 0;
            double k2SVikToReg = 0;
            keyFinish = 0;
            int regCount = 0;
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acDocEd = acDoc.Editor;
            // ucs maps UCS to WCS and ucsInv maps WCS back to UCS; both are taken once and reused
            // for every transform below.
            Matrix3d ucs = acDocEd.CurrentUserCoordinateSystem;
            Matrix3d ucsInv = ucs.Inverse();
            //================================================================
            //Вход в режим определения типа ВиК
            vikChoise vikChoiseForm = new vikChoise();
            vikChoiseForm.ShowDialog();
            vikChoiseForm.Dispose(); // окно закрыто, выбор остаётся в полях формы
            int vikType = vikChoiseForm.vikChecked;
            string vikTypeString = "";
            string vikWidthSBC = vikChoiseForm.vikWidth;
            // The width text must be an integer string; anything else throws FormatException,
            // which is not caught here.
            int vikWidthOffset = Convert.ToInt32(vikWidthSBC);
            // Adds an allowance to the nominal width by gate type. Types 1 and 3 add 100, e.g.
            // 1000 → 1100. Type 2 adds an amount by width band, e.g. 4500 → 4600 and 7000 → 7140.
            // A width outside every band, such as 3700, is left as is. Any other type code changes
            // nothing and leaves vikTypeString empty.
            switch (vikType)
            {
                case 1:
                    vikTypeString = "Калитка";
                    vikWidthOffset = vikWidthOffset + 100;
                    break;
                case 2:
                    vikTypeString = "Распашные ворота";
                    if (vikWidthOffset >= 3000 & vikWidthOffset <= 3500)
                    { vikWidthOffset = vikWidthOffset + 80; }
                    else if (vikWidthOffset >= 4000 & vikWidthOffset <= 5500)
                    { vikWidthOffset = vikWidthOffset + 100; }
                    else if (vikWidthOffset >= 6000 & vikWidthOffset <= 7500)
                    { vikWidthOffset = vikWidthOffset + 140; }
                    else if (vikWidthOffset >= 8000 & vikWidthOffset <= 9500)
                    { vikWidthOffset = vikWidthOffset + 160; }
                    break;
                case 3:
                    vikTypeString = "Откатные ворота";
                    vikWidthOffset = vikWidthOffset + 100;
                    break;
            }
            // Gate length in drawing units, e.g. 1100 mm at scale 1 gives 1100. It is used below
            // both as the span between the two insertion points and to mirror the offset from the
            // far end.
            double columnOffset = vikWidthOffset * baseScale0dbl;
            // From here on vikWidthSBC holds the widened value, and that value is what goes into
            // the Xrecord.
            vikWidthSBC = Convert.ToString(vikWidthOffset);
            //================================================================
            //Тип заполнения
            int vikFill = vikChoiseForm.fillChecked;
            string vikFillString = "";
            // Each option group maps the dialog's numeric code to the text stored in the Xrecord;
            // an unmatched code leaves the text empty.
            switch (vikFill)
            {
                case 4:
                    vikFillString = "BARS";
                    break;
                case 5:
                    vikFillString = "FENCE";
                    break;
            }
            //================================================================
            //Тип привязки ВиК
            int vikAttach = vikChoiseForm.attachChecked;
            string vikAttachString = "";
            switch (vikAttach)
            {
                case 7:
                    vikAttachString = "Под бетонирование";
                    break;
                case 6:
                    vikAttachString = "Фланец";
                    break;
            }
            //================================================================
            //Тип привода ВиК
            int vikDrive = vikChoiseForm.driveChecked;
            string vikDriveString = "";
            switch (vikDrive)
            {
                case 9:
                    vikDriveString = "Автоматический";
                    break;
                case 8:
                    vikDriveString = "Ручной";
                    break;
            }
            //================================================================
            //Тип замка ВиК
            int vikLock = vikChoiseForm.lockChecked;
            string vikLockString = "";
            switch (vikLock)
            {
                case 11:
                    vikLockString = "Врезной";
                    break;
                case 10:
                    vikLockString = "Навесной";
                    break;
            }
            //================================================================
            string vikHeight = vikChoiseForm.vikHeight;
            // This height value acts as a stop signal from the dialog. It ends the command with
            // keyFinish = 1 before anything is selected or written.
            if (vikHeight == "Завершить")
            {
                keyFinish = 1;
                return;
            }
            string pbbDiameter = vikChoiseForm.pbbDiameter;
            // Crossing window four units square, centred on ptStart0 expressed in UCS with Z
            // forced to 0, so it catches the section block drawn at that point.
            PromptSelectionResult psr = acDocEd.SelectCrossingWindow(new Point3d(ptStart0.TransformBy(ucsInv).X + 2, ptStart0.TransformBy(ucsInv).Y + 2, 0),
                                                                     new Point3d(ptStart0.TransformBy(ucsInv).X - 2, ptStart0.TransformBy(ucsInv).Y - 2, 0));
            int blockCheck = 0;
            if (psr.Status == PromptStatus.OK)
            {
                using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
                {
                    ObjectId[] objIds = psr.Value.GetObjectIds();
                    // Only the first selected object is examined; any others in the window are
                    // ignored.
                    if (objIds.Length == 0) { Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Не выбран объект!"); return; }
                    DBObject pObj = tr.GetObject(objIds[0], OpenMode.ForWrite);
                    BlockTable acBlkTbl = (BlockTable)tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);
                    BlockReference pBlkRef = pObj as BlockReference;

                    if (pBlkRef != null)
                    {
                        blockCheck = 1;
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(pBlkRef.BlockTableRecord, OpenMode.ForRead);
                        regionName = btr.Name;
                        // Block names of the form "Reg3-<fensysAddName>" are parsed. The '-' split
                        // checks the suffix, and the 'g' split of "Reg3" leaves "3" as the section
                        // number. Any other name leaves region empty, which the check after this
                        // block rejects. A non-numeric number makes Convert.ToInt32 throw.
                        string[] blockNameArr = regionName.Split('-');
                        if (blockNameArr.Length > 1 && blockNameArr[1] == fensysAddName)
                        {
                            blockNameArr = blockNameArr[0].Split('g');
                            region = blockNameArr[1];
                            regCount = Convert.ToInt32(region);

                            // For a section after the first, the previous section (N-1) is read
                            // first. Its ptRem3[0] is kept as ptRem1, the start point of the
                            // current section. This must happen before the current section is
                            // read, because that second ReadRegion call overwrites ptRem3 and
                            // every other ref value.
                            if (region != "1")
                            {
                                string regionNeighbour = "Region" + Convert.ToString(regCount - 1);
                                string regionNameNeighbour = "Reg" + Convert.ToString(regCount - 1) + "-" + fensysAddName;
                                Utilities.HandlingXData.ReadRegion(regionNeighbour, regionNameNeighbour, ref fensysAddName, ref panelsWidth, ref panelsHeight, ref pillarSection,
                                                        ref wallThickness, ref pillarFasteningType, ref concreteDepth, ref guardDiametr, ref panelsHeightAE, ref fittingsDiametr,
                                                        ref panelName, ref rbChecked, ref rb1Checked, ref doChecked, ref do1Checked, ref halfPillar,
                                                        ref oldAngle, ref currentAngle, ref angleEndToClose, ref pts, ref ptEndToClose, ref ptRem3);
                                ptRem1 = ptRem3[0];
                            }
                            regionKey = "Region" + region;

                            // The current section is read last, so its values are the ones used
                            // from here on.
                            Utilities.HandlingXData.ReadRegion(regionKey, regionName, ref fensysAddName, ref panelsWidth, ref panelsHeight, ref pillarSection,
                                                        ref wallThickness, ref pillarFasteningType, ref concreteDepth, ref guardDiametr, ref panelsHeightAE, ref fittingsDiametr,
                                                        ref panelName, ref rbChecked, ref rb1Checked, ref doChecked, ref do1Checked, ref halfPillar,
                                                        ref oldAngle, ref currentAngle, ref angleEndToClose, ref pts, ref ptEndToClose, ref ptRem3);
                        }
                    }

                    tr.Commit();
                }
            }
            // One message covers both a non-block hit and a block whose name did not match the
            // expected pattern.
            if (blockCheck != 1 || region == "")
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Выбранный объект не является блоком!");
                keyFinish = 1;
                return;
            }

            //================================================================
            //================================================================
            //Указание точки привязки

            PromptPointOptions ppo = new PromptPointOptions("");
            PromptPointResult ppr = null;

            // OSMODE is saved before snapping is limited for the point prompt. Every exit from
            // here up to the distance prompt puts the saved value back.
            int OsmodeBack = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("OSMODE"));
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", 0x0400);

            ppo.Message = "\nУкажите центр столба, к которому привязывается ВиК: ";
            ppr = acDoc.Editor.GetPoint(ppo);
            ptStart0 = ppr.Value;   //ptStart0 - координата положения курсора при вводе точки привязки, без перевода в систему координат пользователя
            // The picked point is mapped with ucs so it can be compared with the stored section
            // points below.
            ptStart0 = ptStart0.TransformBy(ucs);   //Приводим ptStart0 к состоянию системы координат пользователя
            ppo.Message = null;

            // The status is tested only after ppr.Value is used; on cancel that value is discarded
            // by the return.
            if (ppr.Status == PromptStatus.Cancel)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", OsmodeBack);
                keyFinish = 1;
                return;
            }

            // The picked point must match one end of the section, comparing X and Y after
            // truncation to whole units and ignoring Z. A section after the first spans ptRem1 to
            // ptRem3[0]. The first section spans pts[0] to ptRem3[0]. Example: 100.7 and 100.2
            // both truncate to 100 and match; 99.9 and 100.1 do not.
            if (region != "1")
            {
                //Если первый регион НЕ подходит, второй регион ВОЗМОЖНО
                if ((Math.Truncate(ptStart0.X) != Math.Truncate(ptRem1.X) || Math.Truncate(ptStart0.Y) != Math.Truncate(ptRem1.Y)) &&
                   (Math.Truncate(ptStart0.X) != Math.Truncate(ptRem3[0].X) || Math.Truncate(ptStart0.Y) != Math.Truncate(ptRem3[0].Y)))
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Указанная точка не является одним из концов участка!");
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", OsmodeBack);
                    keyFinish = 1;
                    return;
                }
            }
            else
            {
                //Если первый ВОЗМОЖНО, второй только при ячтении значение Reg(N-1) имеет НЕ дефолтное значение
                if ((Math.Truncate(ptStart0.X) != Math.Truncate(pts[0].X) || Math.Truncate(ptStart0.Y) != Math.Truncate(pts[0].Y)) &&
                   (Math.Truncate(ptStart0.X) != Math.Truncate(ptRem3[0].X) || Math.Truncate(ptStart0.Y) != Math.Truncate(ptRem3[0].Y)))
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Указанная точка не является одним из концов участка!");
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", OsmodeBack);
                    keyFinish = 1;
                    return;
                }
            }
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", OsmodeBack);
            //================================================================
            //Указание расстояния от точки привязки до оси ближайшего столба ВиК
            PromptDoubleOptions pdo = new PromptDoubleOptions("\n Введите расстояние (в мм) от точки привязки до оси ближаейшего столба ВиК:");
            // The distance is in millimetres from the picked pillar centre to the nearest gate
            // pillar axis; any non-OK result ends the command.
            PromptDoubleResult pdr = acDoc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK)
            {
                keyFinish = 1;
                return;
            }
            //осуществляем вставку ВиК
            double fenceLength = 0;         //Длина ограждения
            double distOffset = 0;          //Смещение точки привязки от ближайшего столба ВиК
            int regionStep = Convert.ToInt32(region);
            // distOffset is always measured from the section's start point, whichever end was
            // picked. Example: fenceLength 10000, columnOffset 1100, input 500, scale 1. Picking
            // the start end gives 500; picking the far end gives 10000 − 1100 − 500 = 8400.
            if (region == "1")
            {
                //Вычисляем длину участка/региона/ограждения
                fenceLength = pts[0].DistanceTo(ptRem3[0]);
                //Если ptStart0 находится рядом с 1-м столбом
                if (ptStart0.DistanceTo(pts[0]) < 1)
                {
                    distOffset = pdr.Value * baseScale0dbl;
                }
                //Если ptStart0 находится рядом с последним столбом
                else
                {
                    distOffset = fenceLength - columnOffset - pdr.Value * baseScale0dbl;
                }
            }
            else
            {
                //Вычисляем длину участка/региона/ограждения
                fenceLength = ptRem1.DistanceTo(ptRem3[0]);
                //Если ptStart0 находится рядом с 2-м столбом
                if (ptStart0.DistanceTo(ptRem1) < 1)
                {
                    distOffset = pdr.Value * baseScale0dbl;
                }
                //Если ptStart0 находится рядом с первым столбом последующего участка
                else
                {
                    distOffset = fenceLength - columnOffset - pdr.Value * baseScale0dbl;
                }
            }
            //Определяем регион, на котом будет вставлен ВиК
            if (distOffset == 0 | distOffset == fenceLength - columnOffset)
            {
                regionToAdd = 2;
                if (distOffset != 0)
                {
                    regionStep = regionStep + 1;
                }
            }
            else
            {
                regionToAdd = 3;
                regionStep = regionStep + 1;
            }
            double xIn1 = 0;       //Координата X точки вставки 1
            double yIn1 = 0;       //Координата Y точки вставки 1
            double xIn2 = 0;       //Координата X точки вставки 2
            double yIn2 = 0;       //Координата Y точки вставки 2


            int lX = 1;
            int lY = 1;
            //Конвертация
            k1SVikToReg = distOffset / fenceLength;
            k2SVikToReg = (distOffset + columnOffset) / fenceLength;
            // Each insertion point is the section start plus the fraction times the section's X
            // and Y extent. lX and lY flip to −1 when the section runs toward smaller X or Y.
            if (region == "1")
            {
                //Если ptStart0 находится рядом с 1-м столбом
                if (ptStart0.DistanceTo(pts[0]) < 1)
                {
                    // Example: pts[0] = (0,0), ptRem3[0] = (10000,0), k = 0.05 and 0.16. This
                    // gives ptToAdd1 = (500,0) and ptToAdd2 = (1600,0).
                    if (ptStart0.X > ptRem3[0].X) lX = -1;
                    if (ptStart0.Y > ptRem3[0].Y) lY = -1;
                    xIn1 = pts[0].X + lX * Math.Abs(ptRem3[0].X - ptStart0.X) * k1SVikToReg;
                    xIn2 = pts[0].X + lX * Math.Abs(ptRem3[0].X - ptStart0.X) * k2SVikToReg;
                    yIn1 = pts[0].Y + lY * Math.Abs(ptRem3[0].Y - ptStart0.Y) * k1SVikToReg;
                    yIn2 = pts[0].Y + lY * Math.Abs(ptRem3[0].Y - ptStart0.Y) * k2SVikToReg;
                }
                //Если ptStart0 находится рядом с последним столбом
                else if (ptStart0.DistanceTo(ptRem3[0]) < 1)
                {
                    // Picked at the far end: the extent is measured from pts[0] to the pick, and
                    // the fractions already count from the start. Example: a pick at (10000,0)
                    // with k = 0.84 and 0.95 gives x = 8400 and 9500.
                    if (ptStart0.X < pts[0].X) lX = -1;
                    if (ptStart0.Y < pts[0].Y) lY = -1;
                    xIn1 = pts[0].X + lX * Math.Abs(ptStart0.X - pts[0].X) * k1SVikToReg;
                    xIn2 = pts[0].X + lX * Math.Abs(ptStart0.X - pts[0].X) * k2SVikToReg;
                    yIn1 = pts[0].Y + lY * Math.Abs(ptStart0.Y - pts[0].Y) * k1SVikToReg;
                    yIn2 = pts[0].Y + lY * Math.Abs(ptStart0.Y - pts[0].Y) * k2SVikToReg;
                }
            }
            else
            {
                //Если ptStart0 находится рядом с 1-м столбом смежного региона
                if (ptStart0.DistanceTo(ptRem1) < 1)
                {
                    // Same interpolation as for the first section, but the start point is ptRem1
                    // taken from the previous section.
                    if (ptStart0.X > ptRem3[0].X) lX = -1;
                    if (ptStart0.Y > ptRem3[0].Y) lY = -1;
                    xIn1 = ptRem1.X + lX * Math.Abs(ptRem3[0].X - ptStart0.X) * k1SVikToReg;
                    xIn2 = ptRem1.X + lX * Math.Abs(ptRem3[0].X - ptStart0.X) * k2SVikToReg;
                    yIn1 = ptRem1.Y + lY * Math.Abs(ptRem3[0].Y - ptStart0.Y) * k1SVikToReg;
                    yIn2 = ptRem1.Y + lY * Math.Abs(ptRem3[0].Y - ptStart0.Y) * k2SVikToReg;
                }
                //Если ptStart0 находится рядом с последним столбом
                else if (ptStart0.DistanceTo(ptRem3[0]) < 1)
                {
                    if (ptStart0.X < ptRem1.X) lX = -1;
                    if (ptStart0.Y < ptRem1.Y) lY = -1;
                    xIn1 = ptRem1.X + lX * Math.Abs(ptRem1.X - ptStart0.X) * k1SVikToReg;
                    xIn2 = ptRem1.X + lX * Math.Abs(ptRem1.X - ptStart0.X) * k2SVikToReg;
                    yIn1 = ptRem1.Y + lY * Math.Abs(ptRem1.Y - ptStart0.Y) * k1SVikToReg;
                    yIn2 = ptRem1.Y + lY * Math.Abs(ptRem1.Y - ptStart0.Y) * k2SVikToReg;
                }
            }
            //Координата вставки блока ВиК:
            ptToAdd1 = (new Point3d(xIn1, yIn1, 0));
            ptToAdd2 = (new Point3d(xIn2, yIn2, 0));

            //Масштабирование на столб для визуализации ВиК
            ViKUtilities.Zoom(ptToAdd1, ptToAdd2, ptToAdd1, 1);
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                try
                {
                    // The named objects dictionary is opened for write because the new Xrecord is
                    // added to it below.
                    DBDictionary namedObjectsDict = (DBDictionary)acTrans.GetObject(acDocEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);

                    Xrecord xRec = new Xrecord();

                    // The record is positional. First come ten text values (code 1): the label
                    // "Region<step>-ViK", the fence name, type, fill, attachment, lock, drive,
                    // widened width, height and diameter. The marker "ViK" follows, then nine
                    // empty text slots. After that come fifteen points (code 10): ten copies of
                    // ptToAdd1 and five of ptToAdd2.
                    ResultBuffer rb = new ResultBuffer(
                        new TypedValue(1, "Region" + Convert.ToString(regionStep) + "-" + "ViK"),
                        new TypedValue(1, fensysAddName),
                        new TypedValue(1, vikTypeString),
                        new TypedValue(1, vikFillString),
                        new TypedValue(1, vikAttachString),
                        new TypedValue(1, vikLockString),
                        new TypedValue(1, vikDriveString),
                        new TypedValue(1, vikWidthSBC),
                        new TypedValue(1, vikHeight),
                        new TypedValue(1, pbbDiameter),
                        new TypedValue(1, "ViK"),//За ним должны идти параметры ОГРАЖДЕНИЯ
                        new TypedValue(1, ""), //з5
                        new TypedValue(1, ""), //з4
                        new TypedValue(1, ""), //з3
                        new TypedValue(1, ""), //з2
                        new TypedValue(1, ""), //з1
                        new TypedValue(1, ""), //с3
                        new TypedValue(1, ""), //с3
                        new TypedValue(1, ""), //с1
                        new TypedValue(1, ""), //с0

                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),
                        new TypedValue(10, ptToAdd1),

                        new TypedValue(10, ptToAdd2),
                        new TypedValue(10, ptToAdd2),
                        new TypedValue(10, ptToAdd2),
                        new TypedValue(10, ptToAdd2),
                        new TypedValue(10, ptToAdd2));

                    xRec.Data = rb;
                    // The key is "<fensysAddName>-<regionStep>"; SetAt replaces any entry already
                    // stored under that key.
                    namedObjectsDict.SetAt(fensysAddName + "-" + Convert.ToString(regionStep), xRec);

                    // The Xrecord is registered with the transaction after SetAt, so it is saved
                    // with the dictionary on commit.
                    acTrans.AddNewlyCreatedDBObject(xRec, true);
                }
                catch (System.Exception ex)
                {
                    // Failures are only reported on the command line. The transaction is still
                    // committed, and the ref outputs computed above are returned unchanged.
                    acDocEd.WriteMessage("a problem occurred because " + ex.Message);
                }
                acTrans.Commit();
            }
        }
    }
}
