/*
 * Places a run of panel and pillar blocks in the active AutoCAD drawing. InsertBlock copies a
 * named block definition from a library .dwg next to the assembly into the active database, and
 * BlockJig calls it on demand for the panel block (blockName + "WP") and "pillar300". BlockJig
 * builds a one-panel-plus-pillar template record and takes the run's end point either from an
 * interactive MyBlockJig drag or from ptEndToClose[0]. From basePoint it derives the run direction
 * and anchor corner, then fills a named block record with rotated template copies, cut end panels
 * and pillars. That record is inserted once at the origin of the current space, and end corners
 * and counts go back through out parameters; the caller's basePoint array is also changed when a
 * start pillar is added. The appStatus strings steer the flow, and all drawing changes sit in one
 * transaction that is committed only at the end.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Colors;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.BoundaryRepresentation;

namespace Utilities
{
    /// <summary>
    /// Holds only static methods; nothing is instanced and no state is kept between calls.
    /// </summary>
    public sealed class Utilities
    {
        // Блок для вставки блоков библиотеки из .dwg
        public static int InsertBlock(string blockName)
        {
            // Получение текущего документа и БД
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The library drawing is opened as a side database with no default drawing and no
            // document, so it never appears in the editor; it is read from a Blocks folder beside
            // the running assembly's file, not beside the drawing, and the using block disposes it
            // after cloning.
            using (Database db = new Database(false, true))
            {
                // Адрес библиотеки
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // Чтение и загрузка дабавляемого блока из .dwg библиотеки
                db.ReadDwgFile(assemblyPath + @"\Blocks\FensysElemensLibrary.dwg", FileShare.ReadWrite, true, "");

                // Лист ObjectId блоков
                ObjectIdCollection objectsToClone = new ObjectIdCollection();
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Only the library's block table is read; the found ObjectId is collected here
                    // and used for cloning after this transaction, while the side database is
                    // still open.
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    if (bt.Has(blockName)) objectsToClone.Add(bt[blockName]); // Проверка на наличие в библиотеке
                    else
                    {
                        // A missing name is shown in a modal Windows dialog and reported to the
                        // caller as the return value 1.
                        System.Windows.Forms.MessageBox.Show("Имя блока не найдено!", "Ошибка!", MessageBoxButtons.OK);
                        // The read-only transaction is committed before the early return so it
                        // ends normally; nothing in the side database was changed.
                        tr.Commit();
                        return 1;
                    }
                    tr.Commit();
                }

                // Копирование ObjectId блоков из libraryDb в текущую БД
                if (objectsToClone.Count > 0)
                {
                    // The clone target is the active document's database, whose block table
                    // becomes the owner of the copied definition.
                    Database bd = doc.Database;
                    IdMapping mapping = new IdMapping();
                    // WblockCloneObjects copies the definition together with what it references;
                    // with DuplicateRecordCloning.Ignore an existing record of the same name in
                    // the active drawing is left as it is.
                    bd.WblockCloneObjects(objectsToClone, bd.BlockTableId, mapping, DuplicateRecordCloning.Ignore, false);
                }
            }
            // 0 means the definition was found and cloned; BlockJig then reads it through
            // bt[name].
            return 0;
        }

        // Динамический блок для постановки
        public static void BlockJig(
            // входные параметры
            string fensysAddName, // имя фенсиса
            string blockName, // имя блока
            double lBlock, // длина панели (installationLength)
            double halfPillar, // половина ширины столба (diameter / 2), либо для попытки замыкания Ltrue - 2 * halfPillar
            Point3d[] basePoint, // координаты начала региона(созданная в ручную)
            Point3d[] ptEndToClose, // координаты начала столбов, до которых следует замкнуть
            double oldAngle, // угол между панелями/NCUS на начале
            int region, // регион для постановки
            double angleEndToClose, // угол поворота имеющегося забора (наглухо) для замыкания (половину ненайденной повёрнуть против часовой)
            double baseScale0dbl, // scale0dbl

            // выходные параметры
            out Point3d[] ptEnd,
            out string appStatus,
            out double currentAngle,
            out int panelsCount,
            out int panelsCountCut,
            out int pillarsCount)
        {
            // получаем текущий документ
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // получаем объект редактора из документа
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // получаем объект базы данных из редактора
            Database db = ed.Document.Database;
            Matrix3d UCS = ed.CurrentUserCoordinateSystem;
            Matrix3d UCSinverse = UCS.Inverse();
            // The sign of region selects the mode: positive runs the interactive "prmtr" path with
            // a drag, negative runs the "edgr" path ending at ptEndToClose[0], and region is made
            // positive so later checks only compare it with 1.
            string fensysType = "";
            // appStatus starts as "Продолжить" and may be replaced by the jig's status, by
            // "Замкнуть" when a negative halfPillar arrives in "edgr" mode, or by "Завершить" on
            // failure; the caller reads it back.
            appStatus = "Продолжить";
            if (region > 0)
            {
                fensysType = "prmtr";
            }
            else
            {
                fensysType = "edgr";
                region = -region;
                // In "edgr" mode a negative halfPillar is a flag that switches on closing to an
                // existing run; it is flipped back to a positive width before any geometry uses
                // it.
                if (halfPillar < 0)
                {
                    appStatus = "Замкнуть";
                    halfPillar = -halfPillar;
                }
            }

            // передаётся Point3d basePoint
            Point3d ptOne = new Point3d();
            Point3d ptStolb = new Point3d();
            Point3d ptFensyse = new Point3d();
            Point3d ptMin = new Point3d();
            Point3d ptWay = new Point3d();
            Point3d ptPillarClose = new Point3d();

            // для масштабирования блоков к местоположению _scale
            lBlock *= baseScale0dbl;
            // From here on lBlock and halfPillar are in drawing units, like every constant below
            // multiplied by baseScale0dbl. Example: baseScale0dbl 2 turns a 2500 panel into 5000
            // units.
            halfPillar *= baseScale0dbl;
            // installationLength is not scaled; it only enters the denominator of scale1sup
            // together with refLength, which is read unscaled from blockName.
            double installationLength = 150; // устанавливаемая длина (налаживаем с панелью на столбе)

            // ptEnd always has five slots; which are filled depends on the branch taken near the
            // end, and any early return leaves them as zero points.
            ptEnd = new Point3d[5];
            // j picks which of basePoint[1..4] anchors the run; it is set by the jig or by the
            // angle test below, otherwise it stays 0 and points at basePoint[0].
            int j = 0;

            // Перозначение CurrentAngle 
            currentAngle = oldAngle;

            // допуски по углу
            double oldAngleAccuracy = 10.0 * Math.PI / 180.0;
            // Angle windows relative to oldAngle: a change within 10 degrees counts as going
            // straight on, and one from 135 to 225 degrees as turning back.
            double oldAngleAccuracy2180 = 135.0 * Math.PI / 180.0;
            // smalldbl starts at 1e10 so the first distance met in the nearest-point search always
            // replaces it.
            double smalldbl = Math.Pow(10, 10);
            Point3d centerPoint = new Point3d(0, 0, 0);
            Point3d twoPoints = new Point3d(0, 0, 0);
            Point3d currentPoint = new Point3d(0, 0, 0); // точка первого столба

            // fensysWithPillar becomes "Yes" only when the run turns off the previous direction
            // enough to need its own start pillar, which then serves as the rotation centre for
            // everything placed.
            string fensysWithPillar = ""; // наличие дополнительного столба в начале: "Yes" / "No"
            double halfPillarRotation = 0;

            // масштабы
            double scale1sup = 1 * baseScale0dbl;
            double scale1sub = 1 * baseScale0dbl;
            // Pillar references are always drawn at 0.2 times baseScale0dbl in X and Y; scale1sup
            // and scale1sub are replaced below before they are used.
            double scale0dbl = 0.2 * baseScale0dbl;

            // Every out parameter is assigned before the try block, so each return path, including
            // the catch, leaves them set.
            panelsCount = 0;
            panelsCountCut = 0;
            pillarsCount = 0;

            try
            {
                // Everything added to the drawing goes through this one transaction; any return
                // before the Commit at the end disposes it uncommitted, so the template, the run
                // record and the insert are all discarded.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    //получаем таблицу блоков в DB
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                    // Создаем групповой блок
                    BlockTableRecord recordZ = new BlockTableRecord();
                    // Создаём блок для экрана
                    BlockTableRecord recordP = new BlockTableRecord();

                    // The run record is named from the region number and fensysAddName, e.g.
                    // region 3 with name "A" gives "Reg3-A"; the same name fetches its id later.
                    recordP.Name = "Reg" + Convert.ToString(region) + "-" + fensysAddName;
                    // insCheckOut stays 0 unless the panel definition had to be loaded and the
                    // library did not have it.
                    int insCheckOut = 0;

                    // Вставляем блок регистрационного обозначения
                    if (!bt.Has(blockName + "WP"))
                    {
                        // The panel definition is fetched from the library only when the drawing
                        // lacks it.
                        if ((insCheckOut = InsertBlock(blockName + "WP")) == 1) appStatus = "Завершить";
                    }
                    // Leaving here also skips the Commit, so nothing added so far is kept, and
                    // appStatus tells the caller to finish.
                    if (insCheckOut == 1) return;
                    // By this point the panel definition exists, either from before or as a fresh
                    // clone.
                    BlockTableRecord RegBlock = (BlockTableRecord)tr.GetObject(bt[blockName + "WP"], OpenMode.ForWrite);
                    // br01 is the panel part of the template, placed at the template's origin.
                    BlockReference br01 = new BlockReference(new Point3d(0, 0, 0), RegBlock.ObjectId);

                    // Определение эталонной длины панели по имени блока
                    string fensysLength = blockName.Remove(0, 1);
                    double refLength = 0;
                    if (fensysLength.Length > 4)
                    {
                        refLength = Convert.ToDouble(fensysLength.Remove(4));
                    }
                    else
                    {
                        refLength = Convert.ToDouble(fensysLength);
                    }
                    // Масштабирование блока регистрационного обозначения
                    scale1sup = (lBlock - 2 * halfPillar) / (refLength - 2 * installationLength); ;
                    // scale1sup stretches the panel so its drawn width equals the scaled panel
                    // length minus one pillar width. Example: refLength 2500 gives a denominator
                    // of 2500 - 300 = 2200; lBlock 2500, halfPillar 150 and scale 1 give a
                    // numerator of 2200, so scale1sup is 1. Z stays 1.
                    br01.ScaleFactors = (new Scale3d(scale1sup, scale1sup, 1));

                    // Вставляем блок со столбом
                    if (!bt.Has("pillar300"))
                    {
                        // The pillar definition is loaded on the same on-demand basis.
                        InsertBlock("pillar300");
                    }
                    BlockTableRecord PillarBlock = (BlockTableRecord)tr.GetObject(bt["pillar300"], OpenMode.ForWrite);
                    // The template pillar is centred halfPillar before the panel's end, so copies
                    // spaced lBlock apart leave one pillar between each pair of panels.
                    BlockReference b0 = new BlockReference(new Point3d(lBlock - halfPillar, 0, 0), PillarBlock.ObjectId);

                    // Масштабирование столба
                    b0.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));

                    // Добавляеем блоки во временную область
                    recordZ.AppendEntity(br01);
                    // recordZ is added without a name; it is only the repeating unit whose
                    // references fill recordP.
                    recordZ.AppendEntity(b0);

                    // Добавляем блок в БД
                    bt.Add(recordZ);
                    tr.AddNewlyCreatedDBObject(recordZ, true);
                    // The id is kept because every full panel below is a reference to this
                    // template.
                    ObjectId recordZID = recordZ.ObjectId;

                    // Устанавливаем на выходе нулевые координаты для pasteFensys
                    if (fensysType == "prmtr")
                    {
                        // While the jig drags, the template's base point is the negated
                        // basePoint[0]; it goes back to the origin right after the drag, before
                        // any final reference is built.
                        recordZ.Origin = new Point3d(-basePoint[0].X, -basePoint[0].Y, 0);
                    }

                    DBObject bto = tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // prResult stays null in "edgr" mode; the test ahead of the geometry checks
                    // the mode first, so it is never dereferenced there.
                    PromptResult prResult = null;
                    Point3d pointEnd = new Point3d();

                    // Если операция типа "Разгон"
                    if (fensysType == "prmtr")
                    {
                        // Вставляем блок за место указателя
                        MyBlockJig myEntityJig = new MyBlockJig(basePoint, lBlock, bto, oldAngle, region);
                        string appStatus2;

                        // Точка вставки блока и структурированная точка
                        prResult = myEntityJig.DragMe(recordZ.ObjectId, out pointEnd, out appStatus2, out j);
                        // The jig returns the picked end point, its own status and the anchor
                        // index j; its status replaces appStatus, so a finish or cancel from the
                        // drag ends the method below.
                        appStatus = appStatus2;

                        // Back at the origin so the references built below sit at their computed
                        // positions.
                        recordZ.Origin = new Point3d(0, 0, 0);

                        if (appStatus == "Замкнуть")
                        {
                            // When the drag asks for closing, the picked point is dropped and the
                            // run ends at the start of the run being closed to.
                            pointEnd = ptEndToClose[0];
                        }
                    }
                    // Если операция типа "Замыкание"
                    else if (fensysType == "edgr")
                    {
                        // "edgr" mode has no drag; the end point comes straight from
                        // ptEndToClose[0].
                        pointEnd = ptEndToClose[0];
                    }

                    if (appStatus == "Завершить" || appStatus == "Отменить")
                    {
                        // Returning here skips the Commit, so the template record added above is
                        // rolled back.
                        return;
                    }

                    if (appStatus == "Замкнуть")
                    {
                        // Находим точки вставки столбов для замыкания
                        for (int i = 1; i <= 4; i++)
                        {
                            // First search: the point among ptEndToClose[1..4] nearest
                            // basePoint[0]; both arrays must therefore hold at least five points.
                            if (smalldbl > basePoint[0].DistanceTo(ptEndToClose[i]))
                            {
                                smalldbl = basePoint[0].DistanceTo(ptEndToClose[i]);
                                ptPillarClose = ptEndToClose[i];
                            }
                        }

                        for (int i = 1; i <= 4; i++)
                        {
                            // The second search keeps the distance left by the first loop rather
                            // than starting over, so a basePoint corner replaces ptFensyse only
                            // when it lies nearer to ptPillarClose than that distance.
                            if (smalldbl > ptPillarClose.DistanceTo(basePoint[i]))
                            {
                                smalldbl = ptPillarClose.DistanceTo(basePoint[i]);
                                ptFensyse = basePoint[i];
                            }
                        }
                    }

                    // Если операция типа "Разгон" или "Замыкание"
                    if ((fensysType == "prmtr" && prResult.Status == PromptStatus.OK) || appStatus == "Замкнуть" || fensysType == "edgr")
                    {
                        // Получение U(-oldAngle) вдоль нормали
                        Vector3d normal;
                        // Geometry is built after an accepted drag, when closing, or in "edgr"
                        // mode.
                        double dist;
                        Vector3d xAxis, axis;
                        Matrix3d ocs = doc.Editor.CurrentUserCoordinateSystem;
                        CoordinateSystem3d cs = ocs.CoordinateSystem3d;

                        // Центр текущего UCS в WCS
                        centerPoint = new Point3d(0, 0, 0);
                        // normal is the world +Z direction and xAxis the world +X direction, both
                        // built from basePoint[0]; every rotation below turns about Z.
                        normal = basePoint[0].GetVectorTo(new Point3d(basePoint[0].X, basePoint[0].Y, basePoint[0].Z + 10));
                        dist = pointEnd.DistanceTo(basePoint[0]);
                        xAxis = basePoint[0].GetVectorTo(new Point3d(basePoint[0].X + 10, basePoint[0].Y, basePoint[0].Z));
                        axis = basePoint[0].GetVectorTo(pointEnd);
                        // currentAngle comes from the angle between the direction to the end point
                        // and +X; the Y test maps points below basePoint[0] to 2π minus that
                        // value. Example: π/2 for a point straight below becomes 3π/2.
                        currentAngle = axis.GetAngleTo(xAxis, axis);

                        if (pointEnd.Y < basePoint[0].Y)
                        {
                            currentAngle = (2.0 * Math.PI - currentAngle);
                        }

                        // Расчитываем смещение для зазора продолжения
                        string pillarLength = blockName.Remove(0, 5);
                        // The characters from index 5, cut to three, are compared with "SBB"; a
                        // blockName shorter than five characters makes Remove throw and ends in
                        // the catch.
                        if (pillarLength.Length > 3)
                        {
                            pillarLength = pillarLength.Remove(3);
                        }

                        // Определяем, панель и длину смещения
                        if ((pillarLength == "SBB") &&
                                ((Math.Abs(currentAngle - oldAngle) >= Math.PI / 3 && Math.Abs(currentAngle - oldAngle) <= 2 * Math.PI / 3) ||
                                (Math.Abs(currentAngle - oldAngle) >= 4 * Math.PI / 3 && Math.Abs(currentAngle - oldAngle) <= 5 * Math.PI / 3))
                            )
                        {
                            // A "SBB" block turning by 60 to 120 or 240 to 300 degrees gets a
                            // start gap of 150 scaled units plus half a pillar; every other case
                            // gets 50. Example: scale 1 and halfPillar 150 give 300 or 200.
                            halfPillarRotation = 150 * baseScale0dbl + halfPillar;
                        }
                        else
                        {

                            halfPillarRotation = 50 * baseScale0dbl + halfPillar;
                        }

                        // Определяем, нужен ли дополнительный столб в начале
                        if (((Math.Abs(currentAngle - oldAngle) > oldAngleAccuracy && Math.Abs(currentAngle - oldAngle) < oldAngleAccuracy2180) ||
                            (Math.Abs(currentAngle - oldAngle) > 2 * Math.PI - oldAngleAccuracy2180 && Math.Abs(currentAngle - oldAngle) < 2 * Math.PI - oldAngleAccuracy)) &&
                            (region != 1))

                        {
                            // A start pillar is added for turn differences in (10°,135°) or
                            // (225°,350°), never in region 1. Example: a 90 degree turn adds one,
                            // 5 or 180 degrees do not.
                            fensysWithPillar = "Yes";
                            // ptMin is the unrotated start-pillar position, halfPillarRotation
                            // along +X from basePoint[0]; the pillar gets the matching rotation
                            // about basePoint[0] when it is placed.
                            ptMin = new Point3d(basePoint[0].X + halfPillarRotation, basePoint[0].Y, 0);
                            twoPoints = ptMin.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                        }
                        else { fensysWithPillar = "No"; }
                        if (region == 1) { fensysWithPillar = "No"; }

                        // Находим точку вставки (опору)
                        double test = currentAngle - oldAngle;
                        // test is the turn folded into 0..2π so the quadrant choice works for
                        // either sign of currentAngle - oldAngle.
                        if (test < 0)
                        {
                            test = test + 2.0 * Math.PI;
                        }

                        if ((region != 1))
                        {
                            // Quadrants of the turn choose the anchor corner: up to 45 or over 315
                            // degrees gives 1, up to 135 gives 2, up to 225 gives 3, the rest 4.
                            // Example: a 100 degree turn picks basePoint[2]. Region 1 keeps j as
                            // set earlier.
                            if (test > 2.0 * Math.PI - Math.PI / 4.0 || test <= Math.PI / 4.0)
                            {
                                j = 1;
                            }
                            else if (test > Math.PI / 4.0 && test <= Math.PI - Math.PI / 4.0)
                            {
                                j = 2;
                            }
                            else if (test > Math.PI - Math.PI / 4.0 && test <= Math.PI + Math.PI / 4.0)
                            {
                                j = 3;
                            }
                            else
                            {
                                j = 4;
                            }
                        }

                        // зависит от наличия дополнительного столба
                        if (region == 1)
                        {
                            // In region 1 the direction is measured again from the anchor corner
                            // basePoint[j] instead of the centre, with the same full-circle
                            // correction.
                            normal = basePoint[j].GetVectorTo(new Point3d(basePoint[j].X, basePoint[j].Y, basePoint[j].Z + 10));
                            dist = pointEnd.DistanceTo(basePoint[j]);
                            xAxis = basePoint[j].GetVectorTo(new Point3d(basePoint[j].X + 10, basePoint[j].Y, basePoint[j].Z));
                            axis = basePoint[j].GetVectorTo(pointEnd);
                            currentAngle = axis.GetAngleTo(xAxis, axis);
                            if (pointEnd.Y < basePoint[j].Y)
                            {
                                currentAngle = (2.0 * Math.PI - currentAngle);
                            }
                        }
                        else if (Math.Abs(currentAngle - oldAngle) <= oldAngleAccuracy || Math.Abs(currentAngle - oldAngle) >= 2 * Math.PI - oldAngleAccuracy)
                        {
                            // A nearly straight continuation, within 10 degrees, measures from
                            // basePoint[1] and drops the start pillar, as no new corner is formed.
                            normal = basePoint[1].GetVectorTo(new Point3d(basePoint[1].X, basePoint[1].Y, basePoint[1].Z + 10));
                            dist = pointEnd.DistanceTo(basePoint[1]);
                            xAxis = basePoint[1].GetVectorTo(new Point3d(basePoint[1].X + 10, basePoint[1].Y, basePoint[1].Z));
                            axis = basePoint[1].GetVectorTo(pointEnd);
                            currentAngle = axis.GetAngleTo(xAxis, axis);
                            if (pointEnd.Y < basePoint[1].Y)
                            {
                                currentAngle = (2.0 * Math.PI - currentAngle);
                            }
                            fensysWithPillar = "No";
                        }
                        else if (Math.Abs(currentAngle - oldAngle) >= oldAngleAccuracy2180 && Math.Abs(currentAngle - oldAngle) <= 2 * Math.PI - oldAngleAccuracy2180)
                        {
                            // A turn back of 135 to 225 degrees measures from basePoint[3] and
                            // also goes without a start pillar.
                            normal = basePoint[3].GetVectorTo(new Point3d(basePoint[3].X, basePoint[3].Y, basePoint[3].Z + 10));
                            dist = pointEnd.DistanceTo(basePoint[3]);
                            xAxis = basePoint[3].GetVectorTo(new Point3d(basePoint[3].X + 10, basePoint[3].Y, basePoint[3].Z));
                            axis = basePoint[3].GetVectorTo(pointEnd);
                            currentAngle = axis.GetAngleTo(xAxis, axis);
                            if (pointEnd.Y < basePoint[3].Y)
                            {
                                currentAngle = (2.0 * Math.PI - currentAngle);
                            }
                            fensysWithPillar = "No";
                        }

                        // Корректировка длины установки
                        if (fensysWithPillar == "Yes") { dist = dist - halfPillarRotation; }
                        if (appStatus == "Замкнуть") { dist = dist - halfPillarRotation; }

                        // Число устанавливаемых панелей
                        double eps = 20 * baseScale0dbl;
                        // i is the number of full panels; a remainder just short of a whole panel
                        // (within eps, 20 scaled units, but not within 0.1) rounds the count up.
                        // Example: lBlock 2500, scale 1, dist 7485 leaves 2485, at least 2480, so
                        // i = 3; dist 7400 leaves 2400 and gives i = 2.
                        int i;
                        // погрешность ошибки для дробной части по двум сторонам для получения целого числа при округлении
                        if ((dist % lBlock >= lBlock - eps && dist % lBlock < lBlock - 0.1 * baseScale0dbl))
                        {
                            i = (int)Math.Floor(dist / lBlock) + 1;
                        }
                        else
                        {
                            i = (int)Math.Floor(dist / lBlock);
                        }

                        // уведомление о том, что участок меньше панели
                        if (i == 0 && fensysType == "edgr")
                        {
                            // Only "edgr" mode warns when no full panel fits; the method still
                            // goes on and may place a cut panel.
                            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Длина участка (" + Math.Round(dist) + " мм)\nменьше длины панели (" + lBlock + " мм)!");
                        }

                        // Проверка остатка длины (должен не превышать погрешность = 0,5)
                        double lCut = dist - i * lBlock;
                        // lCut is what is left after full panels; after rounding up it is negative
                        // and becomes 0, as does any remainder under eps or a remainder below the
                        // gap when no full panel fits. Example: dist 7485 with i 3 gives -15, set
                        // to 0.
                        if (lCut < eps || (i == 0 && lCut < halfPillarRotation)) lCut = 0.0;
                        // A remainder too short for a cut panel of its own gives back one full
                        // panel, so that panel's length plus the remainder is later split into two
                        // shorter panels. Example: dist 7600, lBlock 2500, gap 200 gives i 3 and
                        // lCut 100, so i becomes 2. Since lCut cannot be nonzero and below the gap
                        // when i is 0, i never goes negative.
                        if (lCut != 0.0 && lCut < halfPillarRotation)
                        {
                            i--;
                        }

                        // Устанавливаем панели
                        int g = 1;
                        // The body runs once even when i is 0, which still sets ptStolb but adds
                        // nothing; g advances only on insertion, so the loop stops after i panels.
                        // Positions are laid out along +X from the anchor and then rotated by
                        // currentAngle about that same anchor.
                        do
                        {
                            // In region 1 the first panel starts half a pillar past the anchor
                            // corner basePoint[j].
                            if (region == 1)
                            {
                                // Если операция типа "Разгон"
                                ptStolb = new Point3d(lBlock * (g - 1) + basePoint[j].X + halfPillar, basePoint[j].Y, 0);
                            }
                            else if (appStatus == "Замкнуть")
                            {
                                if (fensysWithPillar == "Yes")
                                {
                                    // The start pillar is placed only on the first pass;
                                    // basePoint[0] then moves to it and basePoint[1..4] are
                                    // rebuilt around it, which also changes the caller's array.
                                    if (g == 1)
                                    {
                                        // Вставляем столб на случай продолжения
                                        if (!bt.Has("pillar300"))
                                        {
                                            InsertBlock("pillar300");
                                        }
                                        BlockTableRecord NextPillarBlock = (BlockTableRecord)tr.GetObject(bt["pillar300"], OpenMode.ForWrite);
                                        BlockReference b02 = new BlockReference(ptMin, NextPillarBlock.ObjectId);

                                        // Масштабирование столба
                                        b02.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                                        b02.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                        recordP.AppendEntity(b02);
                                        // The rotated pillar position becomes the new centre for
                                        // every later rotation.
                                        basePoint[0] = b02.Position;

                                        // Обновление углов регионов
                                        basePoint[1] = new Point3d(basePoint[0].X + halfPillar * Math.Cos(currentAngle), basePoint[0].Y + halfPillar * Math.Sin(currentAngle), 0);
                                        // The four corners sit halfPillar from the new centre: [1]
                                        // ahead along currentAngle, [2] 90 degrees to the left,
                                        // [3] behind, [4] to the right. Example: currentAngle 0
                                        // and halfPillar 150 put [1] at +150 X and [2] at +150 Y.
                                        basePoint[2] = new Point3d(basePoint[0].X - halfPillar * Math.Sin(currentAngle), basePoint[0].Y + halfPillar * Math.Cos(currentAngle), 0);
                                        basePoint[3] = new Point3d(basePoint[0].X - halfPillar * Math.Cos(currentAngle), basePoint[0].Y - halfPillar * Math.Sin(currentAngle), 0);
                                        basePoint[4] = new Point3d(basePoint[0].X + halfPillar * Math.Sin(currentAngle), basePoint[0].Y - halfPillar * Math.Cos(currentAngle), 0);
                                    }
                                    // Panels then start half a pillar past the new centre.
                                    ptStolb = new Point3d(lBlock * (g - 1) + basePoint[0].X + halfPillar, basePoint[0].Y, 0);
                                }
                                else
                                {
                                    // Closing without a start pillar starts panels right at the
                                    // anchor corner.
                                    ptStolb = new Point3d(lBlock * (g - 1) + basePoint[j].X, basePoint[j].Y, 0);
                                }
                            }
                            else
                            {
                                // Если операция типа "Замыкание"
                                if (fensysWithPillar == "Yes")
                                {
                                    // Same start pillar and corner rebuild as in the closing
                                    // branch.
                                    if (g == 1)
                                    {
                                        // Вставляем столб на случай продолжения
                                        if (!bt.Has("pillar300"))
                                        {
                                            InsertBlock("pillar300");
                                        }
                                        BlockTableRecord NextPillarBlock = (BlockTableRecord)tr.GetObject(bt["pillar300"], OpenMode.ForWrite);
                                        BlockReference b02 = new BlockReference(ptMin, NextPillarBlock.ObjectId);

                                        // Масштабирование столба
                                        b02.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                                        b02.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                        recordP.AppendEntity(b02);
                                        basePoint[0] = b02.Position;

                                        // Обновление углов регионов
                                        basePoint[1] = new Point3d(basePoint[0].X + halfPillar * Math.Cos(currentAngle), basePoint[0].Y + halfPillar * Math.Sin(currentAngle), 0);
                                        basePoint[2] = new Point3d(basePoint[0].X - halfPillar * Math.Sin(currentAngle), basePoint[0].Y + halfPillar * Math.Cos(currentAngle), 0);
                                        basePoint[3] = new Point3d(basePoint[0].X - halfPillar * Math.Cos(currentAngle), basePoint[0].Y - halfPillar * Math.Sin(currentAngle), 0);
                                        basePoint[4] = new Point3d(basePoint[0].X + halfPillar * Math.Sin(currentAngle), basePoint[0].Y - halfPillar * Math.Cos(currentAngle), 0);
                                    }
                                    ptStolb = new Point3d(lBlock * (g - 1) + basePoint[0].X + halfPillar, basePoint[0].Y, 0);
                                }
                                else
                                {
                                    // Если fensysWithPillar == "No"
                                    if (Math.Abs(currentAngle - oldAngle) > Math.PI / 2.0 && Math.Abs(currentAngle - oldAngle) < 2 * Math.PI - Math.PI / 2.0)
                                    {
                                        // Without a start pillar a turn of more than 90 degrees
                                        // either way starts the panels at basePoint[3], anything
                                        // else at basePoint[1].
                                        ptStolb = new Point3d(lBlock * (g - 1) + basePoint[3].X, basePoint[3].Y, 0);
                                    }
                                    else
                                    {
                                        ptStolb = new Point3d(lBlock * (g - 1) + basePoint[1].X, basePoint[1].Y, 0);
                                    }
                                }
                            }
                            // Очуществляем вставку блока (если целое число больше 0)
                            if (i != 0)
                            {
                                // Each full panel is a reference to the template, so it brings its
                                // panel and its end pillar.
                                BlockReference b = new BlockReference(ptStolb, recordZID);
                                if (fensysWithPillar == "Yes")
                                {
                                    // The rotation centre matches the anchor used for ptStolb, so
                                    // the unrotated offsets swing about the right point.
                                    b.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                }
                                else
                                {
                                    b.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[j]));
                                }
                                recordP.AppendEntity(b);
                                // After the loop panelsCount and pillarsCount both start at i, one
                                // pillar per template copy.
                                g++;
                            }
                        } while (g < i + 1);

                        // Устанавленных панелей
                        panelsCount = i;
                        // Устанавленных столбов
                        pillarsCount = i;

                        // Вставка остатка
                        if ((fensysType == "edgr" || appStatus == "Замкнуть") && lCut != 0.0)
                        {
                            // Вставка двух уменьшенных панелей со столбами, если остаток меньше зазора
                            if (lCut < halfPillarRotation)
                            {

                                // Two cut panels and two pillars fill lCut + lBlock; each panel's
                                // drawn width is half of that minus two pillar widths, taken
                                // relative to a full panel's drawn width. Example: lCut 100,
                                // lBlock 2500, halfPillar 150 gives (2600 - 600) / 2 = 1000 over
                                // 2200, about 0.45.
                                scale1sub = ((lCut + lBlock - 4 * halfPillar) / 2) / (lBlock - 2 * halfPillar);

                                if (i != 0)
                                {
                                    // With full panels placed, ptStolb still holds the last
                                    // inserted position, so the first cut panel starts one panel
                                    // length past it.
                                    ptOne = new Point3d(ptStolb.X + lBlock, ptStolb.Y, ptStolb.Z);
                                }
                                if (!bt.Has(blockName + "WP"))
                                {
                                    InsertBlock(blockName + "WP");
                                }
                                // Values just under 1 snap to exactly 1; the cut panel's X scale
                                // is this ratio times scale1sup, while Y keeps scale1sup.
                                if (scale1sub > 0.9999) scale1sub = 1;
                                BlockTableRecord PanelBlock = (BlockTableRecord)tr.GetObject(bt[blockName + "WP"], OpenMode.ForWrite);
                                BlockReference b1 = new BlockReference(ptOne, PanelBlock.ObjectId);
                                b1.ScaleFactors = (new Scale3d(scale1sub * scale1sup, scale1sup, 1));
                                if (fensysWithPillar == "Yes")
                                {
                                    b1.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                }
                                else
                                {
                                    b1.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[j]));
                                }
                                recordP.AppendEntity(b1);

                                // ptWay is the start of the second cut panel, half the freed
                                // length past the first.
                                ptWay = new Point3d(ptOne.X + (lCut + lBlock) / 2, ptOne.Y, ptOne.Z);

                                // Отдельный блок столба для расчета
                                if (!bt.Has("pillar300"))
                                {
                                    InsertBlock("pillar300");
                                }
                                BlockTableRecord PillarBlock2 = (BlockTableRecord)tr.GetObject(bt["pillar300"], OpenMode.ForWrite);
                                BlockReference b12;
                                if (fensysWithPillar == "Yes")
                                {
                                    // The middle pillar sits half a pillar before ptWay on the
                                    // anchor's Y and gets the same rotation as the panels.
                                    b12 = new BlockReference(new Point3d(ptWay.X - halfPillar, basePoint[0].Y, 0), PillarBlock2.ObjectId);
                                    b12.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                                    b12.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                }
                                else
                                {
                                    b12 = new BlockReference(new Point3d(ptWay.X - halfPillar, basePoint[j].Y, 0), PillarBlock2.ObjectId);
                                    b12.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                                    b12.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[j]));
                                }
                                recordP.AppendEntity(b12);

                                // Позиционирование панели
                                ptFensyse = new Point3d(ptWay.X, ptWay.Y, ptWay.Z);

                                // Отдельный блок регистрационного обозначения
                                BlockTableRecord PillarBlock3 = (BlockTableRecord)tr.GetObject(bt[blockName + "WP"], OpenMode.ForWrite);
                                // The second cut panel uses the same scale as the first.
                                BlockReference b2 = new BlockReference(ptFensyse, PillarBlock3.ObjectId);

                                // Масштабирование блока
                                b2.ScaleFactors = (new Scale3d(scale1sub * scale1sup, scale1sup, 1));
                                if (fensysWithPillar == "Yes")
                                {
                                    b2.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                }
                                else
                                {
                                    b2.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[j]));
                                }
                                recordP.AppendEntity(b2);

                                // Отдельный блок столба для расчета
                                ptMin = new Point3d(ptFensyse.X + ((lCut + lBlock) / 2 - halfPillar), ptFensyse.Y, ptFensyse.Z);
                                // The pair's end pillar sits half a pillar before the end of the
                                // freed length.
                                BlockTableRecord PillarBlock4 = (BlockTableRecord)tr.GetObject(bt["pillar300"], OpenMode.ForWrite);
                                BlockReference b3;
                                if (fensysWithPillar == "Yes")
                                {
                                    b3 = new BlockReference(new Point3d(ptMin.X, basePoint[0].Y, 0), PillarBlock4.ObjectId);
                                    b3.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                                    b3.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                }
                                else
                                {
                                    b3 = new BlockReference(new Point3d(ptMin.X, basePoint[j].Y, 0), PillarBlock4.ObjectId);
                                    b3.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                                    b3.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[j]));
                                }
                                // The pair adds two cut panels and two pillars to the counts.
                                recordP.AppendEntity(b3);

                                // Кол-во уменьшенных панелей
                                panelsCountCut = 2;

                                // Количество устанавливаемых столбов
                                pillarsCount = pillarsCount + 2;
                            }
                            else
                            // Если lCut >= halfPillarRotation вставляем уменьшенную панель
                            {
                                // Позиционирование панели
                                if (i != 0)
                                {
                                    // One cut panel fills the remainder; with full panels placed,
                                    // it starts one panel length past the last.
                                    ptStolb = new Point3d(ptStolb.X + lBlock, ptStolb.Y, 0);
                                }

                                // Погрешность
                                if (fensysWithPillar == "No" && region != 1)
                                {
                                    // Without a start pillar outside region 1 one pillar width
                                    // comes off the remainder, otherwise two. Example: lCut 1200,
                                    // halfPillar 150, lBlock 2500 gives 900/2200 ≈ 0.41 or
                                    // 1050/2200 ≈ 0.48.
                                    scale1sub = (lCut - halfPillar) / (lBlock - 2 * halfPillar);
                                }
                                else
                                {
                                    scale1sub = (lCut - 2 * halfPillar) / (lBlock - 2 * halfPillar);
                                }

                                // Регистрационное обозначение
                                if (!bt.Has(blockName + "WP"))
                                {
                                    InsertBlock(blockName + "WP");
                                }
                                if (scale1sub > 0.9999) scale1sub = 1;
                                BlockTableRecord PanelBlock = (BlockTableRecord)tr.GetObject(bt[blockName + "WP"], OpenMode.ForWrite);
                                BlockReference b = new BlockReference(ptStolb, PanelBlock.ObjectId);
                                b.ScaleFactors = (new Scale3d(scale1sub * scale1sup, scale1sup, 1));
                                if (fensysWithPillar == "Yes")
                                {
                                    b.TransformBy( Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                }
                                else
                                {
                                    b.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[j]));
                                }
                                recordP.AppendEntity(b);

                                // Смещение блока (только в одну сторону)
                                if (fensysWithPillar == "No" && region != 1)
                                {
                                    // The end pillar follows the same split: the full remainder
                                    // past ptStolb in the first case, half a pillar short of it in
                                    // the second.
                                    ptOne = new Point3d(ptStolb.X + lCut, ptStolb.Y, ptStolb.Z);
                                }
                                else
                                {
                                    ptOne = new Point3d(ptStolb.X + lCut - halfPillar, ptStolb.Y, ptStolb.Z);
                                }

                                if (!bt.Has("pillar300"))
                                {
                                    InsertBlock("pillar300");
                                }
                                BlockTableRecord PillarBlock2 = (BlockTableRecord)tr.GetObject(bt["pillar300"], OpenMode.ForWrite);
                                BlockReference b2;
                                if (fensysWithPillar == "Yes")
                                {
                                    b2 = new BlockReference(new Point3d(ptOne.X, basePoint[0].Y, 0), PillarBlock2.ObjectId);
                                    b2.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                                    b2.TransformBy( Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                                }
                                else
                                {
                                    b2 = new BlockReference(new Point3d(ptOne.X, basePoint[j].Y, 0), PillarBlock2.ObjectId);
                                    b2.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                                    b2.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[j]));
                                }
                                // One cut panel and one extra pillar are counted.
                                recordP.AppendEntity(b2);

                                // Кол-во уменьшенных панелей
                                panelsCountCut = 1;

                                // Количество устанавливаемых столбов
                                pillarsCount = pillarsCount + 1;
                            }
                        }


                        // Обновление угла при разгоне
                        if (region == 1)
                        {
                            // For region 1 the end corners are measured from basePoint[0] along
                            // currentAngle, i full panels out: [0] the end point, [1] half a
                            // pillar further, [2] to the left, [3] half a pillar back, [4] to the
                            // right.
                            ptEnd[0] = new Point3d(basePoint[0].X + lBlock * i * Math.Cos(currentAngle), basePoint[0].Y + lBlock * i * Math.Sin(currentAngle), 0);
                            ptEnd[1] = new Point3d(basePoint[0].X + (lBlock * i + halfPillar) * Math.Cos(currentAngle), basePoint[0].Y + (lBlock * i + halfPillar) * Math.Sin(currentAngle), 0);
                            ptEnd[2] = new Point3d(basePoint[0].X + lBlock * i * Math.Cos(currentAngle) - halfPillar * Math.Sin(currentAngle), basePoint[0].Y + lBlock * i * Math.Sin(currentAngle) + halfPillar * Math.Cos(currentAngle), 0);
                            ptEnd[3] = new Point3d(basePoint[0].X + (lBlock * i - halfPillar) * Math.Cos(currentAngle), basePoint[0].Y + (lBlock * i - halfPillar) * Math.Sin(currentAngle), 0);
                            ptEnd[4] = new Point3d(basePoint[0].X + lBlock * i * Math.Cos(currentAngle) + halfPillar * Math.Sin(currentAngle), basePoint[0].Y + lBlock * i * Math.Sin(currentAngle) - halfPillar * Math.Cos(currentAngle), 0);
                            if (!bt.Has("pillar300"))
                            {
                                InsertBlock("pillar300");
                            }
                            BlockTableRecord NextPillarBlock = (BlockTableRecord)tr.GetObject(bt["pillar300"], OpenMode.ForWrite);
                            // A pillar at basePoint[0] itself; rotating about its own position
                            // only turns it to the run direction.
                            BlockReference b1 = new BlockReference(new Point3d(basePoint[0].X, basePoint[0].Y, 0), NextPillarBlock.ObjectId);
                            b1.ScaleFactors = (new Scale3d(scale0dbl, scale0dbl, 1));
                            b1.TransformBy(Matrix3d.Rotation(currentAngle, normal, basePoint[0]));
                            recordP.AppendEntity(b1);

                            // Конечный расчетный столб (кол-во)
                            pillarsCount = pillarsCount + 1;
                        }

                        // Обновление угла при замыкании
                        else if (appStatus == "Замкнуть")
                        {
                            // After both gaps are taken off, a closing span that is too short is
                            // refused: the user is warned, appStatus becomes "Завершить", and the
                            // return skips the Commit so nothing is kept. In the closing case
                            // ptEnd stays as zero points either way.
                            if (dist < halfPillarRotation)
                            {
                                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Длина замыкающего участка (" + Math.Round(dist) + " мм)\nменьше минимально допустимой длины (" + halfPillarRotation + " мм)!");
                                appStatus = "Завершить";
                                return;
                            }
                            // Closing counts one more pillar for the end that meets the existing
                            // run.
                            pillarsCount = pillarsCount + 1;
                        }

                        // Обновление угла конечного устанавливаемого столба
                        else if (fensysWithPillar == "Yes")
                        {
                            // With a start pillar the end point is i panel lengths from the moved
                            // basePoint[0], and the four corners sit half a pillar around it, as
                            // in the start-pillar rebuild.
                            ptEnd[0] = new Point3d(basePoint[0].X + lBlock * i * Math.Cos(currentAngle), basePoint[0].Y + lBlock * i * Math.Sin(currentAngle), 0);
                            ptEnd[1] = new Point3d(ptEnd[0].X + halfPillar * Math.Cos(currentAngle), ptEnd[0].Y + halfPillar * Math.Sin(currentAngle), 0);
                            ptEnd[2] = new Point3d(ptEnd[0].X - halfPillar * Math.Sin(currentAngle), ptEnd[0].Y + halfPillar * Math.Cos(currentAngle), 0);
                            ptEnd[3] = new Point3d(ptEnd[0].X - halfPillar * Math.Cos(currentAngle), ptEnd[0].Y - halfPillar * Math.Sin(currentAngle), 0);
                            ptEnd[4] = new Point3d(ptEnd[0].X + halfPillar * Math.Sin(currentAngle), ptEnd[0].Y - halfPillar * Math.Cos(currentAngle), 0);

                            // Конечный расчетный столб (кол-во)
                            pillarsCount = pillarsCount + 1;
                            
                        }
                        else
                        {
                            // Without a start pillar the run was measured from basePoint[j], so
                            // [1] is i panel lengths from that corner, [3] two pillar halves back,
                            // and [2] and [4] one half back and to the sides.
                            ptEnd[1] = new Point3d(basePoint[j].X + lBlock * i * Math.Cos(currentAngle), basePoint[j].Y + lBlock * i * Math.Sin(currentAngle), 0);
                            ptEnd[2] = new Point3d(basePoint[j].X + (lBlock * i - halfPillar) * Math.Cos(currentAngle) - halfPillar * Math.Sin(currentAngle), basePoint[j].Y + (lBlock * i - halfPillar) * Math.Sin(currentAngle) + halfPillar * Math.Cos(currentAngle), 0);
                            ptEnd[3] = new Point3d(basePoint[j].X + (lBlock * i - 2 * halfPillar) * Math.Cos(currentAngle), basePoint[j].Y + (lBlock * i - 2 * halfPillar) * Math.Sin(currentAngle), 0);
                            ptEnd[4] = new Point3d(basePoint[j].X + (lBlock * i - halfPillar) * Math.Cos(currentAngle) + halfPillar * Math.Sin(currentAngle), basePoint[j].Y + (lBlock * i - halfPillar) * Math.Sin(currentAngle) - halfPillar * Math.Cos(currentAngle), 0);
                            // ptEnd[0] is the midpoint of [2] and [4], the centre of the last
                            // pillar square.
                            ptEnd[0] = new Point3d((ptEnd[2].X + ptEnd[4].X) / 2, (ptEnd[2].Y + ptEnd[4].Y) / 2, 0);
                        }

                        // Открываем временный блок, добавляем в основной блок и закрываем блок временный
                        DBObject bt1 = tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                        // recordP holds every placed reference in world positions; adding it under
                        // its name makes it a block definition whose id is then looked up by that
                        // name.
                        bt.Add(recordP);
                        tr.AddNewlyCreatedDBObject(recordP, true);
                        ObjectId btrId = bt[recordP.Name];

                        // Вставка регистрации фенсиса
                        using (BlockReference acBlRef = new BlockReference(new Point3d(0, 0, 0), btrId))
                        {
                            // Add the new object to the block table record and the transaction
                            BlockTableRecord btr = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                            // A single reference at the origin in the current space shows the
                            // whole run, since the contents of recordP are already in place.
                            btr.AppendEntity(acBlRef);
                            tr.AddNewlyCreatedDBObject(acBlRef, true);
                        }
                    }
                    // Only here are the template, the run definition and the insert made
                    // permanent.
                    tr.Commit();
                }
            }
            catch (System.Exception exception)
            {
                // Any exception, such as a failed parse of blockName, is written to the command
                // line and reported as "Завершить"; the transaction is then disposed without a
                // commit.
                ed.WriteMessage(exception.ToString());
                appStatus = "Завершить";
            }
        }


    }
}
