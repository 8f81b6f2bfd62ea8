using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;

namespace Utilities 
{
    public sealed class HandlingXData  // класс для обработки расширенных данных записанных в AutoCAD
    { 
        public static void WriteFensys (string appStatus, string fensysAddName, int region, double baseScale0dbl) //  метод для записи расширенных данных, в результате создается расширенный блок "FENSYS-", состоящий из блоков участков, причем атрибут расширенного блока равен кол-ву участков, а наименование атрибута --> "fensysXData"
        {             
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForWrite) as BlockTable; // открываем таблицу блоков для записи     

                BlockTableRecord btr = new BlockTableRecord();  // создаем новую запись в таблице блоков

                // The old definition is renamed before it is erased, which frees the name for the
                // new record added below.
                if (bt.Has("FENSYS-" + fensysAddName) == true) //  проверка существования блока и удаление в случае наличия !!!! 1
                {
                    BlockTableRecord btr1 = (BlockTableRecord) tr.GetObject(bt["FENSYS-" + fensysAddName], OpenMode.ForWrite); 
                    btr1.Name = "1234"; 
                    btr1.Erase(true);
                } // конец !!!! 1

                btr.Name = "FENSYS-" + fensysAddName;  // задаем блоку имя FENSYS + регион
                btr.Origin = new Point3d(00, 00, 00); // задаем точку вставки для блока

                ObjectId fensysBlockId = bt.Add(btr);  // добавляем блок в таблицу
                tr.AddNewlyCreatedDBObject(btr, true); // добавляем блок в дравоч транзакцию

                ObjectIdCollection acObjIdColl = new ObjectIdCollection(); // создаем и заполняем массив из блоконв участков для записи в блок FENSYS-
                // Region blocks must exist as "Reg1-…" through "Reg<region>-…", each with at least
                // one reference, otherwise the indexers throw. Only the first reference of each
                // region is collected.
                for (int i = 1; i <= region; i++) 
                {
                    BlockTableRecord btr2 = (BlockTableRecord)tr.GetObject(bt["Reg" + i.ToString() + "-" + fensysAddName], OpenMode.ForRead);
                    
                    ObjectIdCollection objIds = btr2.GetBlockReferenceIds(true, true);
                                       
                    
                    acObjIdColl.Add(objIds[0]);                    
                }

                IdMapping iMap = new IdMapping();

                // The copies land in the new definition, while the collected references stay in
                // their owner until they are erased below.
                acCurDb.DeepCloneObjects(acObjIdColl, fensysBlockId, iMap, false);  // копируем блоки из acObjIdColl в FENSYS-

                using (BlockReference br = new BlockReference(new Point3d(0, 0, 0), fensysBlockId))  // создаем блок по точке вставки 0,0,0
                {
                    br.SetDatabaseDefaults(acCurDb); // инициализируем новый блок параметрами по умолчанию

                    BlockTableRecord btr1 = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite); // открываем пространство модели

                    btr1.AppendEntity(br);  // добавляем блок в пространство модели
                    tr.AddNewlyCreatedDBObject(br, true); // добавляем объект в редактируемую таблицу

                    // ReadFensys reads this XData by position: 0 app name, 1 fensysAddName, 2
                    // appStatus, 3 region count, 4 scale. The order here and there must stay the
                    // same.
                    string regAppName = "fensysXData";  // наименование расширенных данных

                    RegAppTable rat = tr.GetObject(acCurDb.RegAppTableId, OpenMode.ForRead) as RegAppTable; // открываем таблицу атрибутов расширенных данных

                    if (!rat.Has(regAppName)) // проверяем наличие атрибута с таким наименованием
                    {
                        // The app name has to be registered in the RegApp table before XData under
                        // that name can be attached.
                        using (RegAppTableRecord ratr = new RegAppTableRecord()) // если не наден --> создаем
                        {
                            ratr.Name = regAppName; // присваиваем имя для расширенных данных
                            // This reopens the same table for write, so rat can accept the new
                            // record.
                            tr.GetObject(acCurDb.RegAppTableId, OpenMode.ForWrite); 
                            rat.Add(ratr); // заносим их в таблицу атрибутов расширенных данных
                            tr.AddNewlyCreatedDBObject(ratr, true); // редактируем таблицу атрибутов расширенных данных
                        }
                    }

                    using (ResultBuffer rb = new ResultBuffer()) // создаем буфер 
                    {
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, regAppName)); // заносим в него все необходимые данные
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, fensysAddName));
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, appStatus));
                        // Stored under the 16-bit integer code, and ReadFensys converts it back
                        // with ToInt16.
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataInteger16, region));
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataReal, baseScale0dbl));

                        br.XData = rb; // присваиваем расширенный блок буферу
                    }
                }

                foreach (ObjectId acObjId in acObjIdColl) // внутри fensys все заносимые блоки - расширенные и есть их дубликаты без расширенных данных!
                {
                    Entity entity = tr.GetObject(acObjId, OpenMode.ForWrite) as Entity; // по-этому необходимо удалить их
                    entity.Erase(true);
                }

                // Any exception before this point aborts the transaction on dispose, so no block,
                // reference or XData is kept.
                tr.Commit(); // закртыие транзакции        
            }
        }
        /// <summary>
        /// Takes the first selected object, which must be a block reference with "fensysXData". It
        /// splits the reference back into separate region references in the current space, then
        /// erases the combined reference and its definition.
        /// </summary>
        public static void ReadFensys (PromptSelectionResult acSSPrompt, ref string fensysAddName, ref string lastAppStatus, ref int regionsAmount, ref double baseScale0dbl, ref string fensysName, ref ResultBuffer rb0)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // Outputs are reset first, so an early return leaves empty names, zero regions and
            // scale 1.
            rb0 = new ResultBuffer();

            string regApp = "";
            fensysAddName = "";
            lastAppStatus = "";
            regionsAmount = 0;
            fensysName = "";
            baseScale0dbl = 1;

            Autodesk.AutoCAD.DatabaseServices.BlockTableRecord btr2 = new Autodesk.AutoCAD.DatabaseServices.BlockTableRecord();

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                // Only the first selected object is used, and an empty selection throws here.
                ObjectId[] acObjId = acSSPrompt.Value.GetObjectIds();

                DBObject dbObj = tr.GetObject(acObjId[0], OpenMode.ForWrite);
                Entity entity = (Entity)dbObj;

                BlockTable bt = (BlockTable)tr.GetObject(acCurDb.BlockTableId, OpenMode.ForWrite);

                Autodesk.AutoCAD.DatabaseServices.BlockReference blockReference = dbObj as Autodesk.AutoCAD.DatabaseServices.BlockReference;
                if (blockReference != null)
                {
                    btr2 = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(
                        blockReference.BlockTableRecord,
                        OpenMode.ForWrite);

                    rb0 = dbObj.GetXDataForApplication("fensysXData");  // find whether drawing has given extenden data
                }
                else
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Выбранный объект не является блоком!");
                    // Returning without Commit aborts the transaction, so nothing opened for write
                    // is changed.
                    return;
                }

                if (rb0 != null) // if we have extenden data acrually exist
                {
                    // Values are read by position, in the order WriteFensys stores them. Fewer
                    // than five values throws.
                    TypedValue[] tvs = rb0.AsArray();
                    regApp = (string)tvs[0].Value; // 0 - "fensysXData"
                    fensysAddName = (string)tvs[1].Value; // 1 - fensys + region
                    lastAppStatus = (string)tvs[2].Value; // 2 - полилиния открытая или замкнутая
                    regionsAmount = System.Convert.ToInt16(tvs[3].Value); // 3 - кол-во участков                    
                    baseScale0dbl = System.Convert.ToDouble(tvs[4].Value); // № 4 - масштаб блока
                    fensysName = "FENSYS-" + fensysAddName;
                }
                else
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Расширенные данные отсутствуют!\n" +
                      "Это может быть следствием некорректных действий\n" +
                      "или нажатия на ESC.\n" +
                      "Для восстановления периметра используйте 'Ctrl-Z'");
                    // Besides the alert, this marker text in fensysAddName is the only failure
                    // sign returned. The other outputs keep their reset values.
                    fensysAddName = "Расширенные данные отсутствуют";
                    return;
                }


                // These checks come after the outputs are filled, so on these returns the caller
                // still receives the values that were read.
                if (regApp != "fensysXData")  // если ненйден XData --> выход
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Неверное наименование расширенных данных!");
                    return;
                }

                if (regionsAmount == 0) // проверка на наличие участков // определяем все необходимые данные
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Выбранный объект не содержит участков!");
                    return;
                }

                // The loop below runs i = 1…regionsAmount, so every region definition "Reg<i>-…"
                // must still exist.
                int regions = regionsAmount + 1; // +1 т.к. нужно удалить весь блок периметра, поэтому удаляем один доп. блок блоков

                DBObjectCollection dbObjectCollection = new DBObjectCollection();
                entity.Explode(dbObjectCollection); // взрываем расширенный блок на блоки участков и стойки - фурнитуру!!!!!!!!

                // Only the combined reference and its definition are erased. The region
                // definitions remain and are re-inserted below.
                entity.Erase(true); // удаляем текущий блок --> при взрыве блоков блоки из других частей периметра не удаляются!
                btr2.Erase(true);

                for (int i = 1; i < regions; i++)
                {
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(bt["Reg" + System.Convert.ToString(i) + "-" + fensysAddName], OpenMode.ForWrite);

                    ObjectId acObjIdblock = btr.Id;

                    // Inserted at 0,0,0, the same base point WriteFensys used, so the region
                    // geometry keeps its drawing position.
                    using (BlockReference br = new BlockReference(new Point3d(0, 0, 0), acObjIdblock)) 
                    {                 
                        BlockTableRecord currSpace = tr.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                        currSpace.AppendEntity(br);
                        tr.AddNewlyCreatedDBObject(br, true);
                    }
                }
                tr.Commit(); // закртыие транзакции          
            }
        }
        /// <summary>
        /// Reads the XData of definition blockName under appName, or under appName+"-ViK" when the
        /// first is absent. The layout is 35 values by position: 0 app name, 1–11 strings, 12–15
        /// integer flags, 16–19 reals, 20–24 ptStart, 25–29 ptEndToClose, 30–34 ptEnd. A shorter
        /// buffer throws.
        /// </summary>
        public static void ReadRegion (string appName, string blockName, ref string fensysAddName, ref string panelsWidth0, ref string panelsHeight0, ref string pillarSection0, ref string wallThickness0, ref string pillarFasteningType0, ref string concreteDepth0, ref string guardDiametr0, ref string panelsHeightAE0, ref string fittingsDiametr0, ref string panelName, ref int rbChecked_0, ref int rb1Checked_0, ref int doChecked_0, ref int do1Checked_0, ref double halfPillar, ref double oldAngle, ref double currentAngle, ref double angleEndToClose, ref Point3d[] ptStart, ref Point3d[] ptEndToClose, ref Point3d[] ptEnd)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            ResultBuffer rb;
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {

                BlockTable bt = (BlockTable)tr.GetObject(acCurDb.BlockTableId,OpenMode.ForRead);
                // The indexer throws if no block named blockName exists.
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(bt[blockName], OpenMode.ForWrite);

                rb = btr.GetXDataForApplication(appName); // находим имеющихся расширенных данных

                if (rb == null)
                   rb = btr.GetXDataForApplication(appName + "-ViK"); // для тех, кто записан перед входом в Periphery
                
                // Every output is cleared before reading, so missing XData yields empty strings,
                // zeros and default points.
                fensysAddName = "";        // обнуляем все переменные
                panelsWidth0 = "";
                panelsHeight0 = "";
                pillarSection0 = "";
                wallThickness0 = "";
                pillarFasteningType0 = "";
                concreteDepth0 = "";
                guardDiametr0 = "";
                panelsHeightAE0 = "";
                fittingsDiametr0 = "";
                panelName = "";
                rbChecked_0 = 0;
                rb1Checked_0 = 0;
                doChecked_0 = 0;
                do1Checked_0 = 0;
                halfPillar = 0;
                oldAngle = 0;
                currentAngle = 0;
                angleEndToClose = 0;
            
                // Fresh arrays are assigned, so arrays the caller passed in are left untouched.
                ptStart = new Point3d[5];
                ptEndToClose = new Point3d[5];
                ptEnd = new Point3d[5];
            
                if (rb != null) // если расшириенные данные есть  --> записываем расш. данные в переменные               
                {
                    TypedValue[] tvs = rb.AsArray();
                    // Assigning appName here only changes the local copy.
                    appName = (string)tvs[0].Value;
                    fensysAddName = (string)tvs[1].Value;                  
                    panelsWidth0 = (string)tvs[2].Value;
                    panelsHeight0 = (string)tvs[3].Value;
                    pillarSection0 = (string)tvs[4].Value;
                    wallThickness0 = (string)tvs[5].Value;
                    pillarFasteningType0 = (string)tvs[6].Value;
                    concreteDepth0 = (string)tvs[7].Value;
                    guardDiametr0 = (string)tvs[8].Value;
                    panelsHeightAE0 = (string)tvs[9].Value;
                    fittingsDiametr0 = (string)tvs[10].Value;
                    panelName = (string)tvs[11].Value;
                    rbChecked_0 = System.Convert.ToInt16(tvs[12].Value);
                    rb1Checked_0 = System.Convert.ToInt16(tvs[13].Value);
                    doChecked_0 = System.Convert.ToInt16(tvs[14].Value);
                    do1Checked_0 = System.Convert.ToInt16(tvs[15].Value);
                    halfPillar = System.Convert.ToDouble(tvs[16].Value);
                    oldAngle = System.Convert.ToDouble(tvs[17].Value);
                    currentAngle = System.Convert.ToDouble(tvs[18].Value);
                    angleEndToClose = System.Convert.ToDouble(tvs[19].Value);
                    ptStart[0] = (Point3d)tvs[20].Value;
                    ptStart[1] = (Point3d)tvs[21].Value; 
                    ptStart[2] = (Point3d)tvs[22].Value; 
                    ptStart[3] = (Point3d)tvs[23].Value; 
                    ptStart[4] = (Point3d)tvs[24].Value;
                    ptEndToClose[0] = (Point3d)tvs[25].Value; 
                    ptEndToClose[1] = (Point3d)tvs[26].Value; 
                    ptEndToClose[2] = (Point3d)tvs[27].Value; 
                    ptEndToClose[3] = (Point3d)tvs[28].Value; 
                    ptEndToClose[4] = (Point3d)tvs[29].Value;
                    ptEnd[0] = (Point3d)tvs[30].Value; 
                    ptEnd[1] = (Point3d)tvs[31].Value; 
                    ptEnd[2] = (Point3d)tvs[32].Value; 
                    ptEnd[3] = (Point3d)tvs[33].Value; 
                    ptEnd[4] = (Point3d)tvs[34].Value;
                }
                        
                else // если их нет  --> выход
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Расширенные данные отсутствуют!\n" +
                       "Это может быть следствием некорректных действий\n" +
                       "или нажатия на ESC.\n" +
                       "Для восстановления периметра используйте 'Ctrl-Z'");
                    fensysAddName = "Расширенные данные отсутствуют";
                    return;
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Reads vertices from the "&lt;fensysAddName&gt;-0" record in the named objects
        /// dictionary. It then rewrites record "&lt;fensysAddName&gt;-&lt;region&gt;", replacing
        /// only its vertex slots 0, 5 and 10. region is 1-based.
        /// </summary>
        public static void ReWriteRegion(string fensysAddName, int region, int regionsAmount, string lastAppStatus) // переписать текущий участок (для удаления блока)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            // If the "-0" record is missing, this array of default points is used below.
            Point3d[] DictReWr1vertmass = new Point3d[regionsAmount];

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                DBDictionary pNOD = (DBDictionary)acTrans.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);

                if (pNOD.Contains(fensysAddName + "-0")) // находим, что записана вершина при создании объекта
                {
                    ObjectId idContour = pNOD.GetAt(fensysAddName + "-0");//скопировали данные
                    Xrecord pXrecOfContour = null;
                    pXrecOfContour = (Xrecord)acTrans.GetObject(idContour, OpenMode.ForRead);
                    TypedValue[] ptRbContour = pXrecOfContour.Data.AsArray();

                    DictReWr1vertmass = new Point3d[regionsAmount + 1];

                    int t2;
                    // For a closed contour only regionsAmount vertices are read and the last slot
                    // stays default. For example, with regionsAmount 4 and "Замкнуть", indices 0–3
                    // are read and index 4 is unused.
                    if (lastAppStatus == "Замкнуть") //определяем последнюю вершину в словаре => последняя вершина ПОЛИЛИНИЯ всегда будет прекращена, если полилиния Замкнута, следовательно последняя вершина хранится в переменной верхнего уровня vert[0]
                        t2 = regionsAmount - 1;
                    else
                        t2 = regionsAmount;
                    // The "-0" record must hold at least t2+1 point values, otherwise indexing
                    // throws.
                    for (int i = 0; i <= t2; i++)
                        DictReWr1vertmass[i] = (Point3d)ptRbContour[i].Value; // присвоили данные полилинии DictReWr1vertmass массиву!!
                }
                acTrans.Commit();
            }

            

            // Region k starts at vertex k-1 and ends at vertex k. The last region of a closed
            // contour ends at vertex 0 instead.
            Point3d DictReWr2vert1 = DictReWr1vertmass[region-1]; // первоначальная вершина - (с которой начинается участок) где будет 
            Point3d DictReWr2vert3 = DictReWr1vertmass[0]; // конечная вершина - (полилиния либо остается открытой, и тогда конец ПОЛИЛИНИИ будет забит в эту переменную либо полилиния замыкается и вместо конца вершины вводится начальная точка в качестве конечной)
            Point3d DictReWr2vert2;
            if (region == regionsAmount && lastAppStatus == "Замкнуть")
                DictReWr2vert2 = DictReWr1vertmass[0];
            else
                DictReWr2vert2 = DictReWr1vertmass[region];


            // Record layout is 20 text values followed by 15 points. If the record is missing, the
            // texts stay null and the points stay default.
            string[] DictReWr2rangeType = new string[20]; // создаем пустые массивы

            Point3d[] DictReWr2verts = new Point3d[15];

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                DBDictionary pNOD = (DBDictionary)acTrans.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);

                if (pNOD.Contains(fensysAddName + "-" + region.ToString()))
                {
                    ObjectId idRange = pNOD.GetAt(fensysAddName + "-" + region.ToString());
                    Xrecord xrecRange = null;
                    xrecRange = (Xrecord)acTrans.GetObject(idRange, OpenMode.ForRead);
                    TypedValue[] tvpRange = xrecRange.Data.AsArray();
                    int i;
                    for (i = 0; i < 20; i++)
                    {
                        DictReWr2rangeType[i] = (string)tvpRange[i].Value;
                    }
                    for (; i - 20 < 15; i++)
                    {
                        DictReWr2verts[i - 20] = (Point3d)tvpRange[i].Value;
                    }
                }
                acTrans.Commit();
            }

            // Only slots 0, 5 and 10 change. The other twelve points and all texts are written
            // back as read.
            DictReWr2verts[0] = DictReWr2vert1;
            DictReWr2verts[5] = DictReWr2vert3;
            DictReWr2verts[10] = DictReWr2vert2;
                   
            ///////////////////////// ПЕРЕПИСАТЬ ЗАПИСЬ В СЛОВАРЬ!
            
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                try
                {
                    DBDictionary pNOD = (DBDictionary)acTrans.GetObject(ed.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
                    Xrecord pXrecOfRange = new Xrecord();
                    ResultBuffer rbOfRange = new ResultBuffer();
                    int i;
                    for (i = 0; i < 20; i++)
                    {
                        rbOfRange.Add(new TypedValue((int)DxfCode.Text, DictReWr2rangeType[i]));
                    }
                    for (; i - 20 < 15; i++)
                    {
                        // Points are stored under the X coordinate code, matching how this record
                        // is read above.
                        rbOfRange.Add(new TypedValue((int)DxfCode.XCoordinate, DictReWr2verts[i - 20]));
                    }
                    pXrecOfRange.Data = rbOfRange;
                    // SetAt replaces any entry with the same key by the new Xrecord. The new
                    // object is registered with the transaction only after it is placed in the
                    // dictionary.
                    pNOD.SetAt(fensysAddName + "-" + region.ToString(), pXrecOfRange);
                    acTrans.AddNewlyCreatedDBObject(pXrecOfRange, true);
                    acTrans.Commit();

                }

                catch (System.Exception ex)
                {

                    // On failure only a message is written. The transaction is not committed, so
                    // the dictionary keeps the previous record.
                    ed.WriteMessage("a problem occurred because " + ex.Message);

                }
            }
                               
        }
        /// <summary>
        /// "UCS" saves the current UCS as "Old_UCS" and sets "New_UCS" at basePoint, rotated by
        /// oldAngle about world Z. "WCS" switches the viewport to world. "oldUCS" restores
        /// "Old_UCS", which must already exist or the indexer throws. Any other value changes
        /// nothing.
        /// </summary>
        public static void NewUCS (Point3d basePoint, double oldAngle, string coorSys) // метод для изменения/установленния системы координат чертежа
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                UcsTable acUCSTbl = tr.GetObject(acCurDb.UcsTableId, OpenMode.ForRead) as UcsTable; // устанавливаем таблицу в режиме старта
                UcsTableRecord acUCSTblRec; // инициализируем запись в таблице
                if (coorSys == "UCS") // если текущая ск - UCS 
                {
                    // "Old_UCS" is overwritten on every "UCS" call, so it holds the UCS from
                    // before the latest call.
                    if (!acUCSTbl.Has("Old_UCS")) // добавляем запись в таблицу с прежней ск
                    {
                        acUCSTblRec = new UcsTableRecord();
                        acUCSTblRec.Name = "Old_UCS";
                        tr.GetObject(acCurDb.UcsTableId, OpenMode.ForWrite);
                        acUCSTbl.Add(acUCSTblRec);
                        tr.AddNewlyCreatedDBObject(acUCSTblRec, true);
                    }
                    else
                    {
                        acUCSTblRec = tr.GetObject(acUCSTbl["Old_UCS"], OpenMode.ForWrite) as UcsTableRecord;
                    }

                    CoordinateSystem3d acUCSCoor3d = acEd.CurrentUserCoordinateSystem.CoordinateSystem3d;

                    acUCSTblRec.Origin = acUCSCoor3d.Origin; // записываем координаты прежней ск                    
                    acUCSTblRec.XAxis = acUCSCoor3d.Xaxis;
                    acUCSTblRec.YAxis = acUCSCoor3d.Yaxis;
                    

                    if (!acUCSTbl.Has("New_UCS")) // добавляем запись в таблицу с новой ск (по умолч)
                    {
                        acUCSTblRec = new UcsTableRecord();
                        acUCSTblRec.Name = "New_UCS";                       
                        tr.GetObject(acCurDb.UcsTableId, OpenMode.ForWrite);
                        acUCSTbl.Add(acUCSTblRec);
                        tr.AddNewlyCreatedDBObject(acUCSTblRec, true);
                    }
                    else
                    {
                        acUCSTblRec = tr.GetObject(acUCSTbl["New_UCS"], OpenMode.ForWrite) as UcsTableRecord;
                    }

                    /// вычисление координат для новой системы
                    Point3d pt1 = new Point3d(basePoint.X + 10, basePoint.Y, basePoint.Z);

                    Vector3d vec3 = new Vector3d();
                    vec3 = basePoint.GetVectorTo(new Point3d(basePoint.X, basePoint.Y, basePoint.Z + 10));
                    // Both axes are built by rotating the same point, by oldAngle and by
                    // oldAngle+π/2, which keeps them perpendicular. For example, oldAngle = π/2
                    // gives an X axis along world Y and a Y axis along world −X.
                    Point3d pt2 = pt1.TransformBy(Matrix3d.Rotation(oldAngle, vec3, basePoint));
                    Point3d pt3 = pt1.TransformBy(Matrix3d.Rotation(oldAngle + Math.PI / 2, vec3, basePoint));
                    Vector3d vecX = basePoint.GetVectorTo(pt2);
                    Vector3d vecY = basePoint.GetVectorTo(pt3);

                    acUCSTblRec.Origin = basePoint; // записываем координаты новой ск
                    acUCSTblRec.XAxis = vecX;
                    acUCSTblRec.YAxis = vecY;

                    ViewportTableRecord acVptblRec = (ViewportTableRecord)tr.GetObject(acDoc.Editor.ActiveViewportId, OpenMode.ForWrite);

                    acVptblRec.IconAtOrigin = true; // чтобы иконка с пиктограммой ск отображалась в точке вставки блоков
                    acVptblRec.IconEnabled = true;
                    acVptblRec.SetUcs(acUCSTblRec.ObjectId); // выставляем ск для нового чертежа = UCS (выбранная)
                    // Changes to the viewport record show on screen only after this call.
                    acDoc.Editor.UpdateTiledViewportsFromDatabase(); // обновляем ск
                }
                else if (coorSys == "WCS") // если текущая ск - WCS
                {
                    ViewportTableRecord acVptblRec = (ViewportTableRecord)tr.GetObject(acDoc.Editor.ActiveViewportId, OpenMode.ForWrite);

                    acVptblRec.IconAtOrigin = true; // чтобы иконка с пиктограммой ск отображалась в точке вставки блоков
                    acVptblRec.IconEnabled = true;
                    acVptblRec.SetUcsToWorld(); // выставляем ск для нового чертежа = WCS (выбранная)
                    acDoc.Editor.UpdateTiledViewportsFromDatabase(); // обновляем ск
                }
                else if (coorSys == "oldUCS") // если текущая ск - Old_UCS 
                {
                    acUCSTblRec = tr.GetObject(acUCSTbl["Old_UCS"], OpenMode.ForWrite) as UcsTableRecord; // возвращаем данные прежней сиситемы координат (которая была до первого выбора блока)

                    ViewportTableRecord acVptblRec = (ViewportTableRecord)tr.GetObject(acDoc.Editor.ActiveViewportId, OpenMode.ForWrite);

                    acVptblRec.IconAtOrigin = true; // чтобы иконка с пиктограммой ск отображалась в точке вставки блоков
                    acVptblRec.IconEnabled = true;
                    acVptblRec.SetUcs(acUCSTblRec.ObjectId); // выставляем ск для нового чертежа = UCS (выбранная)
                    acDoc.Editor.UpdateTiledViewportsFromDatabase(); // обновляем ск
                }
                tr.Commit();
            }           
        }
    }
}
