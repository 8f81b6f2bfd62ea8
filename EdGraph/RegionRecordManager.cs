/*
 * Stores and edits fence-segment data as Xrecords in the active drawing's named objects
 * dictionary, and checks each segment's length against its panel width. A segment record holds 20
 * text values followed by 15 points. RBToXRec builds one from a block's XData under the key formed
 * by its second XData value, a dash and the region number, which is the key form CheckDist looks
 * up for segments 1 to n and for the base-point record at 0. XRecReWrite, ChangeRegion and
 * ChangeRegionsNumber each read a record in one open-close transaction, then write a fresh Xrecord
 * in a second transaction, replacing the entry under the target key.
 */
using System;
using System.Windows.Forms;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;

namespace EdGraph
{
    /// <summary>
    /// Holds only static methods, and every call works on whichever document is active in the
    /// editor at that moment.
    /// </summary>
    public sealed class RegionRecordManager
    {
        /// <summary>
        /// Copies the XData of the block definition named blockName into a new segment Xrecord. The
        /// XData is looked up for appName first and, when none is attached, for appName with the
        /// -ViK suffix. If neither exists, nothing is stored and the unchanged transaction is
        /// committed. Values 0 to 19 are written as text and 20 to 34 as points, so the XData must
        /// hold at least 35 values.
        /// </summary>
        public static void RBToXRec(string appName, string blockName, int region)
        {
            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Open the Block table for read
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

                // The BlockTable indexer throws when blockName is not defined, and this happens
                // outside the try block below, so that exception reaches the caller.
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(bt[blockName], OpenMode.ForWrite);

                // Read the XData
                ResultBuffer rb = btr.GetXDataForApplication(appName);
                if (rb == null)
                    rb = btr.GetXDataForApplication(appName + "-ViK");

                //Если в выбранном именованном блоке есть XData
                if (rb != null)
                {
                    // Values are copied by position, so their order in the XData fixes each slot
                    // of the record. CheckDist later reads slot 2 as the panel width and slot 16
                    // as half the pillar width.
                    TypedValue[] data = rb.AsArray();

                    //Сохраняем XData в словарь
                    try
                    {
                        //Получаем именованный объект словаря
                        DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);

                        // Create and initialize a new Xrecord 
                        Xrecord acXrec = new Xrecord();


                            // Create the data for the Xrecord 
                            ResultBuffer rbData = new ResultBuffer(
                                new TypedValue((int)DxfCode.Text, data[0].Value),
                                new TypedValue((int)DxfCode.Text, data[1].Value),
                                new TypedValue((int)DxfCode.Text, data[2].Value),
                                new TypedValue((int)DxfCode.Text, data[3].Value),
                                new TypedValue((int)DxfCode.Text, data[4].Value),
                                new TypedValue((int)DxfCode.Text, data[5].Value),
                                new TypedValue((int)DxfCode.Text, data[6].Value),
                                new TypedValue((int)DxfCode.Text, data[7].Value),
                                new TypedValue((int)DxfCode.Text, data[8].Value),
                                new TypedValue((int)DxfCode.Text, data[9].Value),
                                new TypedValue((int)DxfCode.Text, data[10].Value),
                                new TypedValue((int)DxfCode.Text, data[11].Value),
                                new TypedValue((int)DxfCode.Text, data[12].Value),
                                new TypedValue((int)DxfCode.Text, data[13].Value),
                                new TypedValue((int)DxfCode.Text, data[14].Value),
                                new TypedValue((int)DxfCode.Text, data[15].Value),
                                new TypedValue((int)DxfCode.Text, data[16].Value),
                                new TypedValue((int)DxfCode.Text, data[17].Value),
                                new TypedValue((int)DxfCode.Text, data[18].Value),
                                new TypedValue((int)DxfCode.Text, data[19].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[20].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[21].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[22].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[23].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[24].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[25].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[26].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[27].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[28].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[29].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[30].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[31].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[32].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[33].Value),
                                new TypedValue((int)DxfCode.XCoordinate, data[34].Value)
                                );
                            //Добавляем в Xrecord
                            acXrec.Data = rbData;

                        //Добавляем элемент данных в словарь именованных объектов
                        acLayoutDict.SetAt((string)data[1].Value + "-" + region.ToString(), acXrec);
                        // Registering the Xrecord with the transaction ties it to the commit
                        // below. The key comes from data[1]: with data[1] equal to F and region 2
                        // the entry is F-2, the name CheckDist reads for segment 2, and any
                        // existing entry under that key is replaced.
                        tr.AddNewlyCreatedDBObject(acXrec, true);


                    }
                    catch (System.Exception ex)
                    {
                        // A short XData list throws at the first missing index, which happens
                        // while the buffer is built and before anything is added to the
                        // dictionary. The message goes to the command line and the commit below
                        // still runs.
                        ed.WriteMessage("a problem occurred because " + ex.Message);
                    }


                }
                // Reached on every path that does not throw out of the method, including when the
                // copy failed inside the try block.
                tr.Commit();
            }
        }

        /// <summary>
        /// Copies the segment record stored under regionFrom to the key regionIn, value by value,
        /// through two fixed-size arrays. If regionFrom is absent, the arrays keep their defaults,
        /// so 20 null texts and 15 origin points are written under regionIn. Reading needs at least
        /// 35 values with strings first and points after. An existing regionIn entry is replaced.
        /// </summary>
        public static void XRecReWrite(string regionFrom, string regionIn)
        {
            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
            TransactionManager tm = db.TransactionManager;

            //Считываем данные Xrecord
            string[] appControl = new string[20];
            // Holds slots 20 to 34 of the record, kept apart from the 20 text slots because they
            // are read back as Point3d.
            Point3d[] appArray = new Point3d[15];

            using (var tr = tm.StartOpenCloseTransaction())
            {
                //Получаем именованный объект словаря 
                DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);

                if (acLayoutDict.Contains(regionFrom))
                {
                    //Получаем её ID
                    ObjectId outId = acLayoutDict.GetAt(regionFrom);

                    //Получаем Xrecord
                    Xrecord acXrec = null;

                    //Открываем объект Xrecord для чтения
                    acXrec = (Xrecord)tr.GetObject(outId, OpenMode.ForRead);
               
                    TypedValue[] controlArray = acXrec.Data.AsArray();
                  
                    int k;

                    for (k = 0; k < 20; k++)
                    {
                        appControl[k] = (string)(controlArray[k]).Value;
                    }
                    // k carries over from the first loop at 20, and this loop runs while k - 20 <
                    // 15, so k goes from 20 to 34 and record slot k lands in appArray[k - 20].
                    for (; k - 20 < 15; k++)
                    {
                        appArray[k - 20] = (Point3d)(controlArray[k]).Value;
                    }
                   
                }
                tr.Commit();
            }

            // The read transaction above is already committed, so the write starts a new one and
            // builds a new Xrecord instead of editing the old one.
            using (var tr = tm.StartOpenCloseTransaction())
            {
                try
                {
                    DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
    
                    //Сохраняем данные в Xrecord
                    Xrecord acXrec = new Xrecord();
                    ResultBuffer rbData = new ResultBuffer();
                    int j;
                    // Values are emitted again with the type codes RBToXRec uses, text and then
                    // XCoordinate points, so the copy keeps the layout that readers index by
                    // position.
                    for (j = 0; j < 20; j++)
                    {
                        rbData.Add(new TypedValue((int)DxfCode.Text, appControl[j]));
                      
                    }
                    for (; j - 20 < 15; j++)
                    {

                        rbData.Add(new TypedValue((int)DxfCode.XCoordinate, appArray[j - 20]));
                    }
                   
                    acXrec.Data = rbData;

                    //Добавляем элемент данных в словарь именованных объектов
                    acLayoutDict.SetAt(regionIn, acXrec);
                    tr.AddNewlyCreatedDBObject(acXrec, true);

                    tr.Commit();
                }
                catch (System.Exception ex)
                {
                    // On any failure Commit is skipped, so disposing the transaction discards the
                    // dictionary change, and only the message reaches the user.
                    ed.WriteMessage("a problem occurred because " + ex.Message);
                }
                finally
                {
                    tr.Dispose();
                }

            }
        }



        /// <summary>
        /// Rewrites the segment record recordName with its first text value set to Region followed
        /// by regionNumber, so regionNumber 4 gives Region4, and leaves the other 34 values as
        /// read. It uses the same read-then-write pattern and 20-text, 15-point layout as
        /// XRecReWrite, including writing null texts and origin points when the record is missing.
        /// </summary>
        public static void ChangeRegion(string recordName, int regionNumber)
        {
            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
            TransactionManager tm = db.TransactionManager;

            //Считываем данные Xrecord
            string[] appControl = new string[20];
            Point3d[] appArray = new Point3d[15];

            using (var tr = tm.StartOpenCloseTransaction())
            {
                //Получаем именованный объект словаря 
                DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);

                if (acLayoutDict.Contains(recordName))
                {
                    //Получаем её ID
                    ObjectId outId = acLayoutDict.GetAt(recordName);

                    //Получаем Xrecord
                    Xrecord acXrec = null;

                    //Открываем объект Xrecord для чтения
                    acXrec = (Xrecord)tr.GetObject(outId, OpenMode.ForRead);

                    TypedValue[] controlArray = acXrec.Data.AsArray();

                    int k;

                    for (k = 0; k < 20; k++)
                    {
                        appControl[k] = (string)(controlArray[k]).Value;
                    }
                    for (; k - 20 < 15; k++)
                    {
                        appArray[k - 20] = (Point3d)(controlArray[k]).Value;
                    }

                }
                tr.Commit();
            }

            // Set between the two transactions, so slot 0 is the only value that changes, and the
            // record keeps its dictionary key.
            appControl[0] = "Region" + regionNumber.ToString();

            using (var tr = tm.StartOpenCloseTransaction())
            {
                try
                {
                    DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);

                    //Сохраняем данные в Xrecord
                    Xrecord acXrec = new Xrecord();
                    ResultBuffer rbData = new ResultBuffer();
                    int j;
                    for (j = 0; j < 20; j++)
                    {
                        rbData.Add(new TypedValue((int)DxfCode.Text, appControl[j]));

                    }
                    for (; j - 20 < 15; j++)
                    {

                        rbData.Add(new TypedValue((int)DxfCode.XCoordinate, appArray[j - 20]));
                    }

                    acXrec.Data = rbData;

                    //Добавляем элемент данных в словарь именованных объектов
                    acLayoutDict.SetAt(recordName, acXrec);
                    // The new Xrecord goes in under the same name as the one just read, so SetAt
                    // above swapped it in place of the old one.
                    tr.AddNewlyCreatedDBObject(acXrec, true);

                    tr.Commit();
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("a problem occurred because " + ex.Message);
                }
                finally
                {
                    tr.Dispose();
                }

            }
        }

        /// <summary>
        /// Sets the fourth text value, slot 3, of the record recordName to regionNumber in decimal,
        /// so 7 becomes the text 7. This record is read as six strings, a shorter layout than the
        /// segment records. The rewrite keeps only those six values, so anything stored after slot
        /// 5 is dropped.
        /// </summary>
        public static void ChangeRegionsNumber(string recordName, int regionNumber)
        {
            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            Editor ed = AcAp.DocumentManager.MdiActiveDocument.Editor;
            TransactionManager tm = db.TransactionManager;

            //Считываем данные Xrecord
            string[] appControl = new string[6];

            using (var tr = tm.StartOpenCloseTransaction())
            {
                //Получаем именованный объект словаря 
                DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);

                if (acLayoutDict.Contains(recordName))
                {
                    //Получаем её ID
                    ObjectId outId = acLayoutDict.GetAt(recordName);

                    //Получаем Xrecord
                    Xrecord acXrec = null;

                    //Открываем объект Xrecord для чтения
                    acXrec = (Xrecord)tr.GetObject(outId, OpenMode.ForRead);

                    TypedValue[] controlArray = acXrec.Data.AsArray();

                    int k;

                    for (k = 0; k < 6; k++)
                    {
                        appControl[k] = (string)(controlArray[k]).Value;
                    }
                }
                tr.Commit();
            }

            // Assigned even when the record was missing, in which case the other five slots stay
            // null and are written that way.
            appControl[3] = Convert.ToString(regionNumber);

            using (var tr = tm.StartOpenCloseTransaction())
            {
                try
                {
                    DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);

                    //Сохраняем данные в Xrecord
                    Xrecord acXrec = new Xrecord();
                    ResultBuffer rbData = new ResultBuffer();
                    int j;
                    for (j = 0; j < 6; j++)
                    {
                        rbData.Add(new TypedValue((int)DxfCode.Text, appControl[j]));

                    }
   

                    acXrec.Data = rbData;

                    //Добавляем элемент данных в словарь именованных объектов
                    acLayoutDict.SetAt(recordName, acXrec);
                    tr.AddNewlyCreatedDBObject(acXrec, true);

                    tr.Commit();
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("a problem occurred because " + ex.Message);
                }
                finally
                {
                    tr.Dispose();
                }

            }
        }


        /// <summary>
        /// Warns when a segment's length leaves a closing panel too narrow. Base points come from
        /// the record fensysAddName-0, and segment k runs from point k-1 to point k, or back to
        /// point 0 for the last segment when lastAppStatus is Замкнуть. For each segment it reads
        /// the panel width and half pillar width from record fensysAddName-k and shortens the
        /// length for corners with neighbouring segments. It shows an alert when the remainder
        /// modulo the panel width is nonzero after rounding but below the minimum width.
        /// </summary>
        public static void CheckDist(string lastAppStatus, string fensysAddName, int regionsAmount)
        {

            Document acDoc = AcAp.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            Editor ed = acDoc.Editor;
            TransactionManager tm = db.TransactionManager;

            #region переменные, компоненты модуля
            // Corner window limits: a turn between 10° and 135°, or its mirror between 225° and
            // 350°, counts as a corner that takes up length.
            double angle1 = 10 * Math.PI / 180;
            double angle2 = 135 * Math.PI / 180;

            // Thickness of a fence module, in the same units as the distances, which the alerts
            // label mm. Each corner consumes this plus two half pillars.
            double fenceModuleThickness = 200;
            //Координаты базовых точек (незамкнутый контур)
            Point3d[] basePoints = new Point3d[regionsAmount + 1];
            //Координаты базовых точек (замкнутый контур)
            if (lastAppStatus == "Замкнуть")
            {
                // A closed contour has as many points as segments because the last segment returns
                // to point 0, while an open one needs one more.
                basePoints = new Point3d[regionsAmount];
            }

            Point3d firstPoint;
            Point3d secondPoint;

            double angle;
            double angleFirst;
            double anglePrevious;

            Vector3d vectCheck;
            Vector3d vectorY;
            Vector3d vect;
            string panelWidth = "";
            double halfPillar = 0;
            #endregion

            #region чтение базовых точек контура
            //Исходный контур
            using (var tr = tm.StartOpenCloseTransaction())
            {
                DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);

                if (acLayoutDict.Contains(fensysAddName + "-0"))
                {
                    //Получаем её ID
                    ObjectId outId = acLayoutDict.GetAt(fensysAddName + "-0");

                    //Получаем Xrecord
                    Xrecord acXrec = null;

                    //Открываем объект Xrecord для чтения
                    acXrec = (Xrecord)tr.GetObject(outId, OpenMode.ForRead);

                    TypedValue[] appArray = acXrec.Data.AsArray();

                    // Every value in this record is cast to a point, and the record must hold no
                    // more values than basePoints has slots. If the record is missing, all base
                    // points stay at the origin.
                    for (int k = 0; k < appArray.Length; k++)
                    {
                        basePoints[k] = (Point3d)(appArray[k]).Value;
                    }
                }
                tr.Commit();
            }



            #endregion
            firstPoint = new Point3d(0, 0, 0);
            secondPoint = new Point3d(0, 0, 0);

            angle = 0; //текущий угол
            angleFirst = 0; //угол первого участка
            anglePrevious = 0; //угол предыдущего участка
            panelWidth = "";
            halfPillar = 0;

            #region необходимые проверки
            for (int k = 1; k <= regionsAmount; k++)
            {

                using (var tr = tm.StartOpenCloseTransaction())
                {
                    DBDictionary acLayoutDict = (DBDictionary)tr.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);

                    //Если в словаре есть запись участка
                    if (acLayoutDict.Contains(fensysAddName + "-" + Convert.ToString(k)))
                    {
                        //Получаем её ID
                        ObjectId outId = acLayoutDict.GetAt(fensysAddName + "-" + Convert.ToString(k));

                        //Получаем Xrecord
                        Xrecord acXrec = null;

                        //Открываем объект Xrecord для чтения
                        acXrec = (Xrecord)tr.GetObject(outId, OpenMode.ForRead);

                        TypedValue[] appArray = acXrec.Data.AsArray();

                        // Slot 2 must be integer text, since every check below parses it with
                        // Int32.Parse, and slot 16 is half a pillar's width. A missing segment
                        // record leaves the previous segment's values in place. For segment 1 that
                        // means the empty width, which Int32.Parse rejects.
                        panelWidth = (string)(appArray[2]).Value;
                        halfPillar = Convert.ToDouble((appArray[16]).Value);
                    }
                    tr.Commit();
                }
                firstPoint = basePoints[k - 1];

                if (k == regionsAmount && lastAppStatus == "Замкнуть")
                {
                    secondPoint = basePoints[0];
                }

                else
                {
                    secondPoint = basePoints[k];
                }

                vectorY = firstPoint.GetVectorTo(new Point3d(firstPoint.X, firstPoint.Y, firstPoint.Z + 10));
                double dist = secondPoint.DistanceTo(firstPoint);
                vectCheck = firstPoint.GetVectorTo(new Point3d(firstPoint.X + 10, firstPoint.Y, firstPoint.Z)); //горизонтальный вектор
                vect = firstPoint.GetVectorTo(secondPoint);
                // The segment direction is measured against the +X vector, and the result is
                // replaced by 2π minus itself when the second point lies lower in Y.
                angle = vect.GetAngleTo(vectCheck, vect);
                if (secondPoint.Y < firstPoint.Y) angle = 2.0 * Math.PI - angle;

                // The first segment has no previous segment, so its length is checked without a
                // corner deduction, and its direction is kept for the closing segment. When
                // regionsAmount is 1, this branch is taken even for a closed contour.
                if (k == 1)
                {
                    angleFirst = angle;

                    // Example: with width 2500, halfPillar 40 and dist 10100, the remainder 100
                    // rounds to a nonzero value and is below 200 + 2·40 = 280, so the alert
                    // reports a 100 mm closing panel. A remainder of 0 passes.
                    if ((Math.Round(dist % Int32.Parse(panelWidth)) != 0) && (dist % Int32.Parse(panelWidth) < 2 * halfPillar + fenceModuleThickness))
                    {
                        AcAp.ShowAlertDialog("Участок 1: длина " +
                                              Math.Round(dist).ToString() + " мм;" + "\n" +
                                              "Ширина панелей: " + panelWidth + " мм;" + "\n" +
                                              "Ширина замыкающей панели: " +
                                              Math.Round(dist % Int32.Parse(panelWidth)).ToString() + " мм;" + "\n" +
                                              "Минимально допустимая ширина: " +
                                              (fenceModuleThickness + 2 * halfPillar).ToString() + " мм."
                                              );
                    }
                }

                else if (k == regionsAmount && lastAppStatus == "Замкнуть")
                {
                    // The closing segment of a closed contour touches two corners, the one with
                    // the previous segment and the one back to segment 1, so up to two deductions
                    // of 2·halfPillar + 200 apply.
                    if ((Math.Abs(angle - anglePrevious) > angle1 && Math.Abs(angle - anglePrevious) < angle2) ||
                       (Math.Abs(angle - anglePrevious) > (2 * Math.PI - angle2)
                       && Math.Abs(angle - anglePrevious) < (2 * Math.PI - angle1)))
                    {
                        dist -= (2 * halfPillar + fenceModuleThickness);
                    }
                    anglePrevious = angle;

                    // angle takes the first segment's direction so that the same window test
                    // measures the turn at the closing corner.
                    angle = angleFirst;

                    if ((Math.Abs(angle - anglePrevious) > angle1 && Math.Abs(angle - anglePrevious) < angle2) ||
                       (Math.Abs(angle - anglePrevious) > (2 * Math.PI - angle2)
                       && Math.Abs(angle - anglePrevious) < (2 * Math.PI - angle1)))
                    {
                        dist -= (2 * halfPillar + fenceModuleThickness);
                    }

                    if ((Math.Round(dist % Int32.Parse(panelWidth)) != 0) && (dist % Int32.Parse(panelWidth) < 2 * halfPillar + fenceModuleThickness))
                    {
                        AcAp.ShowAlertDialog("Участок " + k.ToString() + ": длина " +
                                              Math.Round(dist).ToString() + " мм;" + "\n" +
                                              "Ширина панелей: " + panelWidth + " мм;" + "\n" +
                                              "Ширина замыкающей панели: " +
                                              Math.Round(dist % Int32.Parse(panelWidth)).ToString() + " мм;" + "\n" +
                                              "Минимально допустимая ширина: " +
                                              (fenceModuleThickness + 2 * halfPillar).ToString() + " мм."
                                              );
                    }

                }

                else
                {
                    // Middle segments also deduct for a turn between π/4 and 4.5π/3, that is 45°
                    // to 270°. Together with the two windows, this covers any turn strictly
                    // between 10° and 350°. Only the corner with the previous segment is deducted
                    // here.
                    if ((Math.Abs(angle - anglePrevious) > angle1 && Math.Abs(angle - anglePrevious) < angle2) ||
                       (Math.Abs(angle - anglePrevious) > (2 * Math.PI - angle2)
                       && Math.Abs(angle - anglePrevious) < (2 * Math.PI - angle1)) ||
                       (Math.Abs(angle - anglePrevious) > (Math.PI / 4) && Math.Abs(angle - anglePrevious) < (4.5 * Math.PI / 3))
                       )
                    {
                        dist -= (2 * halfPillar + fenceModuleThickness);
                    }
                    if ((Math.Round(dist % Int32.Parse(panelWidth)) != 0) && (dist % Int32.Parse(panelWidth) < 2 * halfPillar + fenceModuleThickness))
                    {
                        AcAp.ShowAlertDialog("Участок " + k.ToString() + ": длина " +
                                              Math.Round(dist).ToString() + " мм;" + "\n" +
                                              "Ширина панелей: " + panelWidth + " мм;" + "\n" +
                                              "Ширина замыкающей панели: " +
                                              Math.Round(dist % Int32.Parse(panelWidth)).ToString() + " мм;" + "\n" +
                                              "Минимально допустимая ширина: " +
                                              (fenceModuleThickness + 2 * halfPillar).ToString() + " мм."
                                              );
                    }
                }
                // Carries this segment's direction to the next iteration as the previous angle.
                anglePrevious = angle;
            }
            #endregion
        }
    }
}
