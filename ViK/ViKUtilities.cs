/*
 * AutoCAD helpers for gates (ВиК): Zoom fits a window into the current view, and ViKJig places a
 * gate block in a fence region. ViKJig scales a library block drawn for a 1000 mm opening to the
 * gate width, loads it if the drawing lacks it, and lets the user pick the gate side through
 * MyViKJig only when no side is given. It then rotates the block along the fence, mirrors it for
 * the chosen side, and wraps it in a new block definition named after the region. A reference to
 * that block is added to the current space, all in one transaction.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace ViK
{
    public sealed class ViKUtilities
    {
        // Показ на экране окна pMin - pMax (если окно пустое - с центром в pCenter), увеличенного в dFactor раз
        public static void Zoom(Point3d pMin, Point3d pMax, Point3d pCenter, double dFactor)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (ViewTableRecord view = ed.GetCurrentView())
            {
                double width = Math.Abs(pMax.X - pMin.X);
                double height = Math.Abs(pMax.Y - pMin.Y);
                Point2d center = new Point2d((pMin.X + pMax.X) / 2, (pMin.Y + pMax.Y) / 2);
                // Only a zero-size window falls back to the current view size centred on pCenter,
                // so dFactor alone sets the zoom.
                if (width == 0 && height == 0)
                {
                    center = new Point2d(pCenter.X, pCenter.Y);
                    width = view.Width;
                    height = view.Height;
                }

                // Сохраняем пропорции экрана
                double ratio = view.Width / view.Height;
                // The smaller side is widened to the screen ratio: with a 200 x 100 view (ratio 2)
                // and a 100 x 100 window, width becomes 200 and the whole window stays visible.
                if (width > height * ratio) height = width / ratio;
                else width = height * ratio;

                view.CenterPoint = center;
                // dFactor above 1 shows more of the drawing, e.g. 1.2 leaves a margin around the
                // window.
                view.Width = width * dFactor;
                view.Height = height * dFactor;
                ed.SetCurrentView(view);
            }
        }

        // Постановка блока ВиК участка
        public static void ViKJig(
            // входные параметры
            string fensysAddName, // имя фенсиса
            string blockName, // имя блока библиотеки ВиК, после "|" - привод
            int region, // регион для постановки
            double vikWidth, // ширина ВиК с учётом смещения
            double halfPillar, // половина ширины столба
            Point3d basePoint, // первая точка ВиК
            double oldAngle, // угол ограждения
            int vikChecked, // сторона ВиК (0 - не выбрана)
            double baseScale0dbl, // масштаб

            // выходные параметры
            ref string appStatus,
            ref int keyBaseOrientation)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Drops the drive part after "|": "name|drive" gives "name".
            string blockNameTrim = blockName.Split('|')[0];
            // Width in drawing units; e.g. vikWidth 4000 at scale 1 gives lBlock 4000 and scaleX1
            // 4.
            double lBlock = vikWidth * baseScale0dbl;
            // блоки ВиК библиотеки начерчены для проёма 1000 мм
            double scaleX1 = lBlock / 1000;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Opened for write because the region's new block definition is added to it below.
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                if (!bt.Has(blockNameTrim))
                {
                    // A result of 1 is treated as failure: the status tells the caller to stop,
                    // and leaving without Commit discards the transaction.
                    if (Utilities.Utilities.InsertBlock(blockNameTrim) == 1)
                    {
                        appStatus = "Завершить";
                        return;
                    }
                }
                ObjectId vikBlockId = bt[blockNameTrim];

                // Сторону ВиК выбирает пользователь, если она ещё не выбрана
                keyBaseOrientation = vikChecked;
                if (vikChecked == 0)
                {
                    MyViKJig myViKJig = new MyViKJig(basePoint, lBlock, tr.GetObject(db.BlockTableId, OpenMode.ForRead), oldAngle, region, lBlock, blockNameTrim, scaleX1);
                    string appSt;
                    myViKJig.DragMe(vikBlockId, out appSt, out keyBaseOrientation);
                    appStatus = appSt;
                }

                // Блок ВиК по направлению ограждения
                BlockReference br = new BlockReference(basePoint, vikBlockId);
                br.ScaleFactors = new Scale3d(scaleX1, scaleX1, 1);
                // The vector points along +Z, so the block turns by oldAngle radians in the XY
                // plane about the gate's first point.
                Vector3d normal = basePoint.GetVectorTo(new Point3d(basePoint.X, basePoint.Y, basePoint.Z + 10));
                br.TransformBy(Matrix3d.Rotation(oldAngle, normal, basePoint));

                // Отражения по стороне ВиК, как в MyViKJig.WorldDraw
                Vector3d along = new Vector3d(Math.Cos(oldAngle), Math.Sin(oldAngle), 0);
                // ln runs along the fence through the first point and ln2 across it through the
                // opening's middle; mirroring in ln2 swaps the ends, mirroring in ln flips the
                // block to the other side of the fence.
                Point3d middle = basePoint + along * (lBlock / 2);
                Line3d ln = new Line3d(basePoint, basePoint + along);
                Line3d ln2 = new Line3d(middle, middle + new Vector3d(-along.Y, along.X, 0));
                // kViK blocks take both mirrors, ovViK only the end swap and rvViK only the side
                // flip; side 2 swaps ends, 3 does both, 4 flips sides and 1 leaves the block as
                // placed.
                bool hinge = blockNameTrim.StartsWith("kViK") || blockNameTrim.StartsWith("ovViK");
                bool side = blockNameTrim.StartsWith("kViK") || blockNameTrim.StartsWith("rvViK");
                if (hinge && (keyBaseOrientation == 2 || keyBaseOrientation == 3)) br.TransformBy(Matrix3d.Mirroring(ln2));
                if (side && (keyBaseOrientation == 3 || keyBaseOrientation == 4)) br.TransformBy(Matrix3d.Mirroring(ln));

                // Блок участка с ВиК и его вставка
                BlockTableRecord recordP = new BlockTableRecord();
                recordP.Name = "Reg" + Convert.ToString(region) + "-" + fensysAddName;
                recordP.AppendEntity(br);
                bt.Add(recordP);
                tr.AddNewlyCreatedDBObject(recordP, true);
                // The gate reference is registered only after its owner definition has been added
                // to the block table.
                tr.AddNewlyCreatedDBObject(br, true);
                // Inserted at the origin with unit scale, since the inner reference already
                // carries the world position, rotation and scale.
                using (BlockReference acBlRef = new BlockReference(new Point3d(0, 0, 0), recordP.ObjectId))
                {
                    BlockTableRecord btr = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    btr.AppendEntity(acBlRef);
                    tr.AddNewlyCreatedDBObject(acBlRef, true);
                }
                tr.Commit();
            }
        }
    }
}
