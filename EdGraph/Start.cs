/*
 * Implements AutoCAD commands that rebuild a fence system, stored as a chain of region blocks,
 * into one editable polyline and keep stored point data in step with edits to that polyline.
 * RunFensysCommand picks a block near a point, reads its fence XData and deletes the text layer
 * for that fence. It then collects each region's start and end points from the region blocks'
 * XData, erases those blocks, and saves the points and a summary in named-dictionary Xrecords
 * before drawing the polyline. Under EdGr, acPolyMod is attached to the polyline's Modified event
 * and rewrites the point Xrecord, shifting per-region records when vertices are added or removed,
 * until StEv detaches it. ChRB prints a region block's XData to the command line.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Utilities;
using MiteDor;
using AddFens;
using Perimeter;
using ViK;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace EdGraph
{
    /// <summary>
    /// Instance state is only the polyline from the last rebuild; each static command creates a new
    /// Start, so each rebuild's handler sees the acPoly of its own run.
    /// </summary>
    public sealed class Start
    {
		[CommandMethod("EdGr")]
		public static void EdGr()
		{
			Start g = new Start();
			g.RunFensysCommand("EdGr");
		}
		
		[CommandMethod("EdCo")]
		public static void EdCo()
		{
			Start g = new Start();
			g.RunFensysCommand("EdCo");
		}
						
		/// <summary>
		/// The command name differs from the application string; only the string passed here
		/// selects branches inside RunFensysCommand.
		/// </summary>
		[CommandMethod("ViK1")]
		public static void ViK1()
		{
			Start g = new Start();
			g.RunFensysCommand("ViK");
		}
		
		/// <summary>
		/// Branches on application ("EdGr", "EdCo", "ViK" or "AddF"): pick and validate a block,
		/// read fence data, drop the text layer, optionally run the sub-editor, then rebuild
		/// regions into a polyline and store its points. Each early return leaves the drawing as it
		/// was at that step.
		/// </summary>
		public void RunFensysCommand(string application)
        {
			ResultBuffer rez = null;
			Document acDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			Database acCurDb = acDoc.Database;
			Editor acEd = acDoc.Editor;
			// Defaults to 1:1; ReadFensys overwrites it through ref, and EdCo recomputes it from
			// scaleRatio.
			double fensysScaleDouble = 1.0;
			Point3d pnt = new Point3d();
			int isBlock = 0;
			string fensysAddName = "";
			string fensysName = "";
			string lastAppStatus = "";
			string regionBlockName = "";
			int regionsNumber = 0;
			string xDataKey = "";
			string xDataKey1 = "";
			int regionToAdd = 0;
			int numRegions = 0;
			Point3d ptStart = new Point3d(0.0, 0.0, 0.0);
			Point3d ptViKPoints = new Point3d(0.0, 0.0, 0.0);
			double k1SVikToReg = 0.0;
			int keyFinish = 0;
			PromptSelectionResult selectionAll = null;
			int osm = 0;
			// GetPoint returns UCS coordinates: mUCS maps the pick into world coordinates for pnt,
			// and its inverse mWCS maps pnt back when building the selection window.
			Matrix3d mUCS = acEd.CurrentUserCoordinateSystem;
            Matrix3d mWCS = mUCS.Inverse();

			PromptPointResult acPtResult;
			PromptPointOptions acPtOps = new PromptPointOptions("");
			
			if(application == "AddF")
			{
				// The previous OSMODE is kept in osm so it can be restored right after the pick,
				// on both the cancel and the normal path.
				osm = Convert.ToInt32(AcadApp.GetSystemVariable("OSMODE"));
				AcadApp.SetSystemVariable("OSMODE", 1024);
				acPtOps.Message = "\nУкажите центр столба на присоединяемом объекте: ";				
			}
			else if(application == "ViK")
			{
				osm = Convert.ToInt32(AcadApp.GetSystemVariable("OSMODE"));
				AcadApp.SetSystemVariable("OSMODE", 512);
				acPtOps.Message = "\nУкажите участок для установки ВиК: ";				
			}
			else
			{
				osm = Convert.ToInt32(AcadApp.GetSystemVariable("OSMODE"));
				AcadApp.SetSystemVariable("OSMODE", 512);
				acPtOps.Message = "\nУкажите объект редактирования: ";				
			}
			
			// Value is read before the status check; only Cancel ends the command here, and any
			// other status carries on with this value.
			acPtResult = acDoc.Editor.GetPoint(acPtOps);
            pnt = acPtResult.Value;
            pnt = pnt.TransformBy(mUCS);
            acPtOps.Message = null;

            if(acPtResult.Status == PromptStatus.Cancel)
            {
                AcadApp.SetSystemVariable("OSMODE", osm);
                return;
            }

            AcadApp.SetSystemVariable("OSMODE", osm);

            // AddF searches a 64-unit square (±32) around the pick, the other modes a 4-unit
            // square (±2), both at Z = 0 in UCS coordinates.
            if (application == "AddF")
            {
                selectionAll = acEd.SelectCrossingWindow(
                new Point3d(pnt.TransformBy(mWCS).X + 32, pnt.TransformBy(mWCS).Y + 32, 0),
                new Point3d(pnt.TransformBy(mWCS).X - 32, pnt.TransformBy(mWCS).Y - 32, 0));
            }
            else
            {
                selectionAll = acEd.SelectCrossingWindow(
                new Point3d(pnt.TransformBy(mWCS).X + 2, pnt.TransformBy(mWCS).Y + 2, 0),
                new Point3d(pnt.TransformBy(mWCS).X - 2, pnt.TransformBy(mWCS).Y - 2, 0));
            }

			// If the selection fails, isBlock stays 0 and the "not a block" alert below ends the
			// command.
			if(selectionAll.Status == PromptStatus.OK)
			{
			    using(Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
				{
					var objIds = selectionAll.Value.GetObjectIds();
					if (objIds.Length == 0)
					{
						Application.ShowAlertDialog("Не выбран объект!");
						return;
					}
					// Only the first selected object is tested; any other objects in the window
					// are ignored.
					var ent = acTrans.GetObject(objIds[0], OpenMode.ForWrite);
					var blockTable = (BlockTable)acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);
					
					var br = ent as BlockReference;
					if (br != null)
					{
						isBlock = 1;
					}					
				
					acTrans.Commit();
				}
			}
			
			if (isBlock != 1)
			{
			    Application.ShowAlertDialog("Выбранный объект не является блоком!");
				return;
			}
            else
			{
            // Fills the fence name, its add-name key, last status, region count, scale and the raw
            // XData buffer from the selected block.
            Utilities.HandlingXData.ReadFensys(selectionAll, ref fensysAddName, ref lastAppStatus, ref regionsNumber, ref fensysScaleDouble, ref fensysName, ref rez);

				string scaleRatio = "";

				// Exact double comparison: only these four scales give a ratio, for example 0.002
				// gives "1:500". Any other scale leaves scaleRatio empty.
				switch (fensysScaleDouble)
				{
					case 1.0:
						scaleRatio = "1:1";
						break;
					case 0.01:
						scaleRatio = "1:100";
						break;
					case 0.002:
						scaleRatio = "1:500";
						break;
					case 0.001:
						scaleRatio = "1:1000";
						break;
				}
				
				// Removes the layer "Text - <fensysAddName>" before the rebuild. Used layer: clear
				// its entities, then purge and erase it. Unused layer: erase it directly. Each
				// path commits only right after erasing the layer record.
				using (Transaction acTrans1 = acCurDb.TransactionManager.StartTransaction())
				{
					var acLyrTbl1 = acTrans1.GetObject(acCurDb.LayerTableId,
                                OpenMode.ForRead) as LayerTable;

                    string sLayerName1 = "Text - " + fensysAddName;

                    if (acLyrTbl1.Has(sLayerName1))
                    {
                        List<string> layerName1lst = new List<string>();

                        using (LayerTableRecord acLyrTblRec = (LayerTableRecord)acTrans1.GetObject(acLyrTbl1[sLayerName1], OpenMode.ForWrite))
                        {
                            acLyrTblRec.Name = sLayerName1;

                            if (acLyrTblRec.IsUsed)
                            {
                                string curlayer = Convert.ToString(AcadApp.GetSystemVariable("clayer"));
                                // The target layer is made current first, because AutoCAD refuses
                                // to freeze the current layer, and the loop below freezes every
                                // other layer.
                                acCurDb.Clayer = acLyrTbl1[sLayerName1];

                                // Names of the layers frozen here are collected so the loop
                                // further down can thaw exactly those layers again.
                                foreach (ObjectId lto in acLyrTbl1)
                                {
                                    var lta = acTrans1.GetObject(lto, OpenMode.ForWrite) as LayerTableRecord;
                                    if (lta.Name != sLayerName1)
                                    {
                                        layerName1lst.Add(lta.Name);
                                        lta.IsFrozen = true;
                                    }
                                }

                                var blkTbl = (BlockTable)acTrans1.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);

                                // Walks every block table record, layouts and block definitions
                                // alike, and erases each entity on the target layer so the layer
                                // is no longer referenced.
                                foreach (var btrId in blkTbl)
                                {
                                    var btr = (BlockTableRecord)acTrans1.GetObject(btrId, OpenMode.ForRead);
                                    foreach (var entId in btr)
                                    {
                                        var activeEnt = (Entity)acTrans1.GetObject(entId, OpenMode.ForRead);

                                        if (activeEnt.Layer == sLayerName1)
                                        {
                                            activeEnt.UpgradeOpen();
                                            activeEnt.Erase(true);
                                        }
                                    }
                                }

                                // Thaws by name; the inner break stops at the first layer record
                                // with a matching name.
                                foreach (var item in layerName1lst)
                                {
                                    foreach (var lto in acLyrTbl1)
                                    {
                                        var lta = acTrans1.GetObject(lto, OpenMode.ForWrite) as LayerTableRecord;
                                        if (lta.Name == item)
                                        {
                                            lta.IsFrozen = false;
                                            break;
                                        }
                                    }
                                }

                                // Restores the layer that was current before, if it still exists.
                                if (acLyrTbl1.Has(curlayer))
                                {
                                    acCurDb.Clayer = acLyrTbl1[curlayer];
                                }

                                if (acLyrTbl1.Has(sLayerName1))
                                    {
                                    ObjectIdCollection oidLyr = new ObjectIdCollection();
                                    oidLyr.Add(acLyrTbl1[sLayerName1]);
                                    // Purge keeps in the collection only ids that nothing
                                    // references, so a non-empty collection means the layer can be
                                    // erased.
                                    acCurDb.Purge(oidLyr);

                                    if (oidLyr.Count>0)
                                    {
                                        var vLyr = acTrans1.GetObject(oidLyr[0], OpenMode.ForWrite) as LayerTableRecord;
                                        try
                                        {
                                            vLyr.Erase(true);
                                            acTrans1.Commit();
                                        }
                                        catch(Autodesk.AutoCAD.Runtime.Exception ex)
                                        {
                                            // An erase failure shows the message and ends the
                                            // whole command without any rebuild.
                                            Application.ShowAlertDialog("Ошибка при попытке удалить слой. \nError:\n" + ex.Message);
                                            return;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    acLyrTblRec.Erase(true);
                                    acTrans1.Commit();
                                }
                                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                                {
                                    Application.ShowAlertDialog("Ошибка при попытке удалить слой. \nError:\n" + ex.Message);
                                    return;
                                }
                            }
                        }
                    }
				}
				
				// AddF runs its own step and then continues into the same rebuild as the other
				// modes; there is no return after it.
				if (application == "AddF")
				{
					AddFens.Start.AddF(osm, fensysAddName, lastAppStatus, regionsNumber, fensysName, rez, pnt);
				}
				
				// With no regions there is nothing to rebuild or store.
				if (regionsNumber == 0) return;
				
				ResultBuffer rbTemp= new ResultBuffer();
				Entity[] ent= new Entity[regionsNumber];
				BlockTableRecord btrTemp = new BlockTableRecord();					
												
				// scaleRatio is passed by value, so the ratio parsed here is the one read earlier.
				// For example "1:100" splits into 1 and 100, giving 0.01.
				if (application == "EdCo")
				{
					EdContStart.EditRegions(fensysAddName, lastAppStatus, regionsNumber, scaleRatio, out keyFinish);
					string[] sarrScale = scaleRatio.Split(':');
					fensysScaleDouble = Convert.ToDouble(sarrScale[0])/Convert.ToDouble(sarrScale[1]);
				}
				else if (application == "ViK")
				{
					// ViK returns the number of the region it splits (xDataKey1, as text), how
					// many regions replace it (regionToAdd) and the split points. numRegions is
					// the extra count: 2 gives 1, 3 gives 2.
					ViK.Start.ViK(fensysAddName, pnt, fensysScaleDouble, ref xDataKey1, ref regionToAdd, ref ptStart, ref ptViKPoints, ref k1SVikToReg, ref keyFinish);
					numRegions = regionToAdd - 1;
				}

				// A sub-editor finish flag writes the fence XData back and skips the rebuild.
				if (keyFinish == 1)
				{
					Utilities.HandlingXData.WriteFensys(lastAppStatus, fensysAddName, regionsNumber, fensysScaleDouble);
					return;
				}
			
				// Slot k holds the start (tempPoint3d) and end (tempPoint3d1) of the k-th region
				// in the rebuilt chain, counting the extra regions from a ViK split.
				Point3d[] tempPoint3d = new Point3d[regionsNumber + numRegions];
				Point3d[] tempPoint3d1 = new Point3d[regionsNumber + numRegions];
								
				// counter is the 0-based slot, counter1 counts slots inside the split region, and
				// isVik turns to 1 once the split slots are passed, so later slots map back to the
				// original region numbers.
				int counter = 0;
				int counter1 = 1;
				int isVik = 0;
				
				while (counter < regionsNumber + numRegions)
				{
					// All slots from xDataKey1-1 through xDataKey1+numRegions-1 read the same
					// split block. Example with xDataKey1 "3" and regionToAdd 2: slots 2 and 3
					// read Region3, and slot 4 gives 4+2-2 = 4, reading Region4.
					if (application == "ViK" && (counter >= Convert.ToInt32(xDataKey1)-1) && (counter < Convert.ToInt32(xDataKey1)+numRegions))
					{
						xDataKey = "Region"+Convert.ToString(Convert.ToInt32(xDataKey1));
						regionBlockName = "Reg"+Convert.ToString(Convert.ToInt32(xDataKey1))+"-"+fensysAddName;
						isVik = 1;
					}
					else
					{
						// Outside the split, slot k reads region k+1 before it and region
						// k+2-regionToAdd after it.
						if (isVik == 0)
						{
							xDataKey = "Region"+Convert.ToString(counter + 1);
							regionBlockName = "Reg"+Convert.ToString(counter + 1)+"-"+fensysAddName;
						}
						else if (isVik == 1)
						{
							xDataKey = "Region"+Convert.ToString(counter + 2 - regionToAdd);
							regionBlockName = "Reg"+Convert.ToString(counter + 2 - regionToAdd)+"-"+fensysAddName;
						}
					}
				
					using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
					{
						var blkTbl = (BlockTable)acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);						
						btrTemp = (BlockTableRecord)acTrans.GetObject(blkTbl[regionBlockName], OpenMode.ForWrite);
					
                        // Region data is looked up under the application name "RegionN" first,
                        // then "RegionN-ViK".
                        rez = btrTemp.GetXDataForApplication(xDataKey);
                        if (rez == null && btrTemp.GetXDataForApplication(xDataKey + "-ViK")!=null)
                        {
                            rez = btrTemp.GetXDataForApplication(xDataKey + "-ViK");
                        }

						if (rez != null)
						{
							// regionToAdd-1 equals numRegions, so this range matches the one used
							// above for naming.
							if (application == "ViK" && (counter >= Convert.ToInt32(xDataKey1)-1) && (counter < Convert.ToInt32(xDataKey1)+regionToAdd-1))
							{
								// Two-way split. With k1SVikToReg zero, the chain runs start (item
								// 20) → ptViKPoints → end (item 30), and only the second slot goes
								// to RBToXRec. Otherwise the first slot ends at ptStart, the
								// second starts at ptViKPoints, and only the first goes to
								// RBToXRec.
								if (regionToAdd == 2)
								{
									if (k1SVikToReg == 0)
									{
										if (counter1 == 1)
										{
											var tpairs = rez.AsArray();
											tempPoint3d[counter] = (Point3d)tpairs[20].Value;
											tempPoint3d1[counter] = ptViKPoints;
										}
										else if (counter1 == 2)
										{
											RegionRecordManager.RBToXRec(xDataKey, regionBlockName, counter + 1);
											
											var tpairs1 = rez.AsArray();
											tempPoint3d[counter] = ptViKPoints;
											tempPoint3d1[counter] = (Point3d)tpairs1[30].Value;
										}							
										counter1 = counter1 + 1;						
									}
									else
									{
										if (counter1 == 1)
										{
											RegionRecordManager.RBToXRec(xDataKey, regionBlockName, counter + 1);
											
											var tpairs = rez.AsArray();
											tempPoint3d[counter] = (Point3d)tpairs[20].Value;
											tempPoint3d1[counter] = ptStart;
										}
										else if (counter1 == 2)
										{
											var tpairs1 = rez.AsArray();
											tempPoint3d[counter] = ptViKPoints;
											tempPoint3d1[counter] = (Point3d)tpairs1[30].Value;
										}							
										counter1 = counter1 + 1;
									}
								}
								// Three-way split: start (item 20) → ptStart → ptViKPoints → end
								// (item 30). RBToXRec gets the first and third slots with their
								// 1-based positions.
								if (regionToAdd == 3)
								{
									if (counter1 == 1)
									{
										RegionRecordManager.RBToXRec(xDataKey, regionBlockName, counter + 1);
										
										var tpairs = rez.AsArray();
										tempPoint3d[counter] = (Point3d)tpairs[20].Value;
										tempPoint3d1[counter] = ptStart;
									}
									else if (counter1 == 2)
									{
										var tpairs2 = rez.AsArray();
										tempPoint3d[counter] = ptStart;
										tempPoint3d1[counter] = ptViKPoints;
									}
									else if (counter1 == 3)
									{
										RegionRecordManager.RBToXRec(xDataKey, regionBlockName, counter + 1);
										
										var tpairs3 = rez.AsArray();
										tempPoint3d[counter] = ptViKPoints;
										tempPoint3d1[counter] = (Point3d)tpairs3[30].Value;
									}							
									counter1 = counter1 + 1;
								}
							}
							else
							{
								// Unsplit regions take their start from item 20 and their end from
								// item 30. RBToXRec gets the slot's 1-based position, which
								// differs from the region number after a split.
								RegionRecordManager.RBToXRec(xDataKey, regionBlockName, counter + 1);
								
								var tpairs = rez.AsArray();
								tempPoint3d[counter] = (Point3d)tpairs[20].Value;
								tempPoint3d1[counter] = (Point3d)tpairs[30].Value;
							}
						}
						acTrans.Commit();
					}
					counter = counter + 1;
				}
				
				// Uses the original numbering and count, so every region block read above is
				// erased, each with the first of its references.
				counter = 0;
				while (counter < regionsNumber)
				{
					xDataKey = "Region"+Convert.ToString(counter + 1);
					regionBlockName = "Reg"+Convert.ToString(counter + 1)+"-"+fensysAddName;
					
					using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
					{
						var blkTbl = (BlockTable)acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);						
						btrTemp = (BlockTableRecord)acTrans.GetObject(blkTbl[regionBlockName],OpenMode.ForWrite);
						
						ObjectIdCollection blkRefIds = btrTemp.GetBlockReferenceIds(true, true);
						var acEnt = acTrans.GetObject(blkRefIds[0], OpenMode.ForWrite) as Entity;
						acEnt.Erase(true);
						btrTemp.Erase(true);
						acTrans.Commit();
					}
					counter = counter + 1;
				}
				
				// Stores the chain as one Xrecord "<fensysAddName>-0": the first start point
				// followed by every end point. Example: 3 slots give 4 points, tempPoint3d[0] then
				// tempPoint3d1[0..2]. SetAt replaces an entry with the same key.
				using (Transaction xrecTrans = acDoc.Database.TransactionManager.StartTransaction())
				{
                    try
                    {
						DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acDoc.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
                        Xrecord xRecTemp = new Xrecord();
						ResultBuffer rbXRecTemp = new ResultBuffer();
						
						counter = 0;
						if (counter == 0)
						{
							rbXRecTemp.Add(new TypedValue((int)DxfCode.XCoordinate, tempPoint3d[counter]));
							counter = counter + 1;
						}
						while(counter <= regionsNumber + numRegions)
						{
							rbXRecTemp.Add(new TypedValue((int)DxfCode.XCoordinate, tempPoint3d1[counter - 1]));
							counter = counter + 1;								
						}
						xRecTemp.Data = rbXRecTemp;
                        myDict.SetAt(fensysAddName + "-0", xRecTemp);
                        xrecTrans.AddNewlyCreatedDBObject(xRecTemp, true);
                        xrecTrans.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        // A failure here only prints a message; the polyline is still built below.
                        acEd.WriteMessage("a problem occurred because " + ex.Message);
                    }
				}
					

				// Draws the chain into model space; acPoly stays in the instance field so the
				// Modified handler can read its vertices later.
				using (Transaction acTrans1 = acCurDb.TransactionManager.StartTransaction())
				{				
					var acBlkTbl1 = acTrans1.GetObject(acCurDb.BlockTableId,
                                OpenMode.ForRead) as BlockTable;

		            var acBlkTblRec1 = acTrans1.GetObject(acBlkTbl1[BlockTableRecord.ModelSpace],
		                                OpenMode.ForWrite) as BlockTableRecord;
					
		            acPoly = new Autodesk.AutoCAD.DatabaseServices.Polyline();
					int ico = 0;
		            // A chain whose first start equals its last end is a loop: N regions give N
		            // vertices and a closed polyline. Otherwise N regions give N+1 vertices, open.
		            // For example 4 regions give 4 vertices closed or 5 open.
		            if (tempPoint3d[0] == tempPoint3d1[regionsNumber + numRegions - 1])
		            {    
			            acPoly.AddVertexAt(0, new Point2d(tempPoint3d[0].X, tempPoint3d[0].Y),
			                0, 0, 0);

			            while (ico < regionsNumber + numRegions - 1)
			            {
				            acPoly.AddVertexAt(ico + 1, new Point2d(tempPoint3d1[ico].X, tempPoint3d1[ico].Y),
					        0, 0, 0);
				            ico++;
			            }
			            acPoly.Closed = true;
		            }
		            else
		            {
			            acPoly.AddVertexAt(0, new Point2d(tempPoint3d[0].X, tempPoint3d[0].Y),
			                0, 0, 0);

			            while (ico < regionsNumber + numRegions)
			            {
				            acPoly.AddVertexAt(ico + 1, new Point2d(tempPoint3d1[ico].X, tempPoint3d1[ico].Y),
					            0, 0, 0);
				            ico++;
			            }
		            }
		            acBlkTblRec1.AppendEntity(acPoly);
		            acTrans1.AddNewlyCreatedDBObject(acPoly, true);
					
					acEd.Regen();

					// Summary Xrecord "fensysHandle" with six items, all typed as text: fensys
					// name, add-name key, last status, region count, polyline handle and scale.
					// StEv parses item 4 as hex, and acPolyMod reads items 0 to 3.
					using (Transaction xrecTrans = acDoc.Database.TransactionManager.StartTransaction())
					{
	                    try
	                    {
							DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acDoc.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
	                        Xrecord xRecTemp = new Xrecord();
							ResultBuffer rbXRecTemp = new ResultBuffer(
							        new TypedValue((int)DxfCode.Text, fensysName),
							        new TypedValue((int)DxfCode.Text, fensysAddName),
	                                new TypedValue((int)DxfCode.Text, lastAppStatus),
							        new TypedValue((int)DxfCode.Text, regionsNumber + numRegions),
							        new TypedValue((int)DxfCode.Text, acPoly.Handle.ToString()),
							        new TypedValue((int)DxfCode.Text, fensysScaleDouble));
							
							xRecTemp.Data = rbXRecTemp;
	                        myDict.SetAt("fensysHandle", xRecTemp);
	                        xrecTrans.AddNewlyCreatedDBObject(xRecTemp, true);
	                        xrecTrans.Commit();
							
	                    }
	                    catch (System.Exception ex)
	                    {
	                        acEd.WriteMessage("a problem occurred because " + ex.Message);
	                    }
					}

					// Only EdGr keeps the polyline live. The delegate is bound to this instance,
					// so acPolyMod works on this run's acPoly.
					if (application == "EdGr")
					{
						acPoly.Modified += acPolyModHandler = new EventHandler(acPolyMod);
					}

					acTrans1.Commit();
				}

				// EdCo, AddF and ViK continue with Perimeter.Start.PrmtrEd. An exception from it
				// is swallowed, and FLite1 is then called with 0 instead of leaving the earlier
				// call with 1.
				MiteDor.Start.FLite1(1);

				if (application == "EdCo" || application == "AddF" || application == "ViK")
				{
					try
					{
					    Perimeter.Start.PrmtrEd();
					}
					catch
					{
					    MiteDor.Start.FLite1(0);
					}
				}
			}
        }

        /// <summary>
        /// Finds the polyline whose handle is stored in "fensysHandle" and detaches acPolyMod from
        /// it, then runs PrmtrEd with the same fallback as the rebuild.
        /// </summary>
        [CommandMethod("StEv")]
        public void RemovePlObjEvent()
        {
            
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            Handle fensysHandle = new Handle();

            using (Transaction xrecTrans = acCurDb.TransactionManager.StartTransaction())
            {
                DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);

                if (myDict.Contains("fensysHandle"))
                {
                    ObjectId pEntId;
                    pEntId = myDict.GetAt("fensysHandle");
                    Xrecord xRecEnt = null;
                    xRecEnt = (Xrecord)xrecTrans.GetObject(pEntId, OpenMode.ForRead);
                    var tpairs = xRecEnt.Data.AsArray();
                    // The handle was stored as Handle.ToString(), which is hexadecimal, so it is
                    // parsed back with HexNumber.
                    fensysHandle = new Handle(long.Parse((string)tpairs[4].Value, System.Globalization.NumberStyles.HexNumber));
                }

                xrecTrans.Commit();
            }

            TypedValue[] tval = new TypedValue[1];
            tval.SetValue(new TypedValue((int)DxfCode.Start, "LWPolyline"), 0);
            SelectionFilter filter = new SelectionFilter(tval);

            PromptSelectionResult res = null;
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                // Scans every lightweight polyline in the drawing and stops at the first whose
                // handle matches.
                res = acEd.SelectAll(filter);
                if (res.Status == PromptStatus.OK)
                {
                    SelectionSet sset = res.Value;
                    foreach (SelectedObject so in sset)
                    {
                        Entity en = tr.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;
                        if (en.Handle == fensysHandle)
                        {
                            var polyl = en as Autodesk.AutoCAD.DatabaseServices.Polyline;
                            // Removal uses the static delegate, which is the same delegate EdGr
                            // added, even though this call runs on another instance.
                            polyl.Modified -= acPolyModHandler;
                            break;
                        }
                    }
                }

                tr.Commit();
            }
            
            try
            {
                Perimeter.Start.PrmtrEd();
            }
            catch
            {
                MiteDor.Start.FLite1(0);
            }
        }     
		
        /// <summary>
        /// Runs on every modification of acPoly and keeps "&lt;key&gt;-0" in step with its
        /// vertices. The expected vertex count is the region count for a chain with status
        /// "Замкнуть", else one more. With equal counts moved vertices are written back; otherwise
        /// one insertion or deletion is found and per-region records are shifted.
        /// </summary>
        public void acPolyMod(System.Object senderObj, EventArgs evtArgs)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            Autodesk.AutoCAD.DatabaseServices.TransactionManager trmgr = acCurDb.TransactionManager;
			
			ResultBuffer rbfensysXData = acPoly.GetXDataForApplication("fensysXData");
			string fensysName = "";
			string xRecName = "";
			string lastAppStatus = "";		
			int regionsnumber = 0;
			
			int i = 1;						
			
			using (Transaction xrecTrans = trmgr.StartOpenCloseTransaction())
			{
				DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);
				if(myDict.Contains("fensysHandle"))
				{
					ObjectId pEntId;
					pEntId= myDict.GetAt("fensysHandle");   
					Xrecord xRecEnt = null;
					xRecEnt =(Xrecord) xrecTrans.GetObject(pEntId, OpenMode.ForRead);
					// Items 0–3 of the summary record: fence name, the key of the point Xrecord,
					// last status and region count.
					var tpairs = xRecEnt.Data.AsArray();
					fensysName = (string)tpairs[0].Value;
					xRecName = (string)tpairs[1].Value;
					lastAppStatus = (string)tpairs[2].Value;
					regionsnumber = Convert.ToInt16(tpairs[3].Value);
				}
				xrecTrans.Commit();
			}
			
			int chregnumber = 0;
			
			if (lastAppStatus == "Замкнуть")
			{
				chregnumber = regionsnumber;
			}
			else
			{
				chregnumber = regionsnumber + 1;
			}
			
			int pointsNumber0 = acPoly.NumberOfVertices;
			
			// Same vertex count: only positions may have changed, so each vertex is compared with
			// its stored point.
			if (pointsNumber0 == chregnumber)
			{
				while (i <= chregnumber)
				{
					var acPt3d = acPoly.GetPoint3dAt(i - 1);
			
					Point3d[] tempPoint = new Point3d[chregnumber];
					Point3d tempPoint1 = new Point3d();
							
					// The stored points are reloaded on each pass, so a rewrite from an earlier
					// vertex is already included.
					using (Transaction xrecTrans = trmgr.StartOpenCloseTransaction())
					{
						DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);
						if(myDict.Contains(xRecName+"-0"))
						{
							ObjectId pEntId;
							pEntId= myDict.GetAt(xRecName+"-0");   
							Xrecord xRecEnt = null;
							xRecEnt =(Xrecord) xrecTrans.GetObject(pEntId, OpenMode.ForRead);
							var tpairs = xRecEnt.Data.AsArray();
							

							int tempcounter = 0;
							while (tempcounter < chregnumber)
							{
								tempPoint[tempcounter] = (Point3d)tpairs[tempcounter].Value;
								
								if(tempcounter == i - 1) tempPoint1 = (Point3d)tpairs[tempcounter].Value;
								
								tempcounter = tempcounter + 1;
							}
						}
						xrecTrans.Commit();
					}
				
					// A moved vertex replaces its entry and the whole point list is written again
					// under the same key.
					if (acPt3d != tempPoint1)
					{
						tempPoint[i - 1] = acPt3d;
						using (Transaction xrecTrans = trmgr.StartOpenCloseTransaction())
						{
							try
							{
								DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
								Xrecord xRecTemp = new Xrecord();
								
								ResultBuffer rbXRecTemp = new ResultBuffer();
								
								int innercounter = 0;
								while (innercounter < chregnumber)
								{
									rbXRecTemp.Add(new TypedValue((int)DxfCode.XCoordinate, tempPoint[innercounter]));					
									innercounter = innercounter + 1;
								}
								
								xRecTemp.Data = rbXRecTemp;
								myDict.SetAt(xRecName+"-0", xRecTemp);
								xrecTrans.AddNewlyCreatedDBObject(xRecTemp, true);
								xrecTrans.Commit();
							}
							catch (System.Exception ex)
							{
								acEd.WriteMessage("a problem occurred because " + ex.Message);
							}
						}
					}

					i = i + 1;
					
					// For an open chain the last vertex is also checked right after i is advanced,
					// against tempPoint1, which still holds the stored point from the previous
					// pass.
					if (i == chregnumber && lastAppStatus!="Замкнуть")
					{

						acPt3d = acPoly.GetPoint3dAt(i - 1);

						if (acPt3d != tempPoint1)
						{
							tempPoint[i - 1] = acPt3d;
							using (Transaction xrecTrans = trmgr.StartOpenCloseTransaction())
							{
								try
								{
									DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
									Xrecord xRecTemp = new Xrecord();
								
									ResultBuffer rbXRecTemp = new ResultBuffer();
								
									int innercounter = 0;
									while (innercounter < chregnumber)
									{
										rbXRecTemp.Add(new TypedValue((int)DxfCode.XCoordinate, tempPoint[innercounter]));					
										innercounter = innercounter + 1;
									}
								
									xRecTemp.Data = rbXRecTemp;
									myDict.SetAt(xRecName+"-0", xRecTemp);
									xrecTrans.AddNewlyCreatedDBObject(xRecTemp, true);
									xrecTrans.Commit();
								}
								catch (System.Exception ex)
								{
									acEd.WriteMessage("a problem occurred because " + ex.Message);
								}
							}
						}
					}	
				}
			}
			else
			{
				// The vertex count changed by insertion or deletion. chregnumber1 is the larger of
				// the old and new counts, so tempPoint can hold every position during the shift.
				Point3d acPt3d = new Point3d();
				
				int chregnumber1= 0;
				
				if (pointsNumber0 > chregnumber)
				{
					chregnumber1 = pointsNumber0;
				}
				else
				{
					chregnumber1 = chregnumber;
				}
				
                Point3d[] tempPoint = new Point3d[chregnumber1];

				using (Transaction xrecTrans = trmgr.StartOpenCloseTransaction())
				{
					DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);
					if (myDict.Contains(xRecName + "-0"))
					{
						ObjectId pEntId;
						pEntId = myDict.GetAt(xRecName + "-0");
						Xrecord xRecEnt = null;
						xRecEnt = (Xrecord)xrecTrans.GetObject(pEntId, OpenMode.ForRead);
						var tpairs = xRecEnt.Data.AsArray();

						int tempcounter = 0;
						// In the insertion case the record has one point fewer than chregnumber1,
						// and the last slot gets a default point. Example: open chain of 3
						// regions, 4 stored points, 5 vertices after an insert, so slot 4 is
						// filled.
						while (tempcounter < chregnumber1)
						{
							if (tpairs.Length < chregnumber1 && tempcounter == chregnumber1-1)
							{
								tempPoint[tempcounter] = new Point3d();
							}
							else
							{
								tempPoint[tempcounter] = (Point3d)tpairs[tempcounter].Value;
							}
							tempcounter = tempcounter + 1;
						}
					}
					xrecTrans.Commit();
				}

                int vertexRemoved = 0;
                while (i<=chregnumber1)
                {
					// After a deletion the polyline has one vertex fewer, so the final position
					// uses a default point instead of reading past the last vertex.
					if (i != chregnumber1 || pointsNumber0>chregnumber)
					{
						acPt3d = acPoly.GetPoint3dAt(i - 1);
					}
					else if (pointsNumber0 < chregnumber)
					{
						acPt3d = new Point3d();
					}

                    // The first mismatch marks where a vertex was inserted or removed; after the
                    // shift, later positions match again.
                    if (acPt3d != tempPoint[i - 1])
                    {
                        // Insertion. Example: open chain with 5 slots and the new vertex at index
                        // 2 (i = 3). RBToXRec pairs (3,4) first, then the loop copies slot 3→4 and
                        // 2→3 with pairs (3,4) and (2,3), and slot 2 takes the new vertex.
                        if (pointsNumber0 > chregnumber)
                        {
							int chregnum2 = chregnumber1 - 1;
							
							if(lastAppStatus != "Замкнуть" && chregnum2 == chregnumber1 - 1)
							{
								RegionRecordManager.XRecReWrite(xRecName+"-"+Convert.ToString(chregnum2-1), xRecName+"-"+Convert.ToString(chregnum2));
								RegionRecordManager.ChangeRegion(xRecName+"-"+Convert.ToString(chregnum2), chregnum2);
							}
							if (lastAppStatus=="Замкнуть")
							{
								RegionRecordManager.XRecReWrite(xRecName+"-"+Convert.ToString(chregnumber), xRecName+"-"+Convert.ToString(pointsNumber0));
								RegionRecordManager.ChangeRegion(xRecName+"-"+Convert.ToString(pointsNumber0), pointsNumber0);
							}
							

							// The shift runs from the top down so each point is copied before its
							// source slot is overwritten.
							while (chregnum2>i-1)
							{
								tempPoint[chregnum2] = tempPoint[chregnum2-1];
								RegionRecordManager.XRecReWrite(xRecName+"-"+Convert.ToString(chregnum2-1), xRecName+"-"+Convert.ToString(chregnum2));
								RegionRecordManager.ChangeRegion(xRecName+"-"+Convert.ToString(chregnum2), chregnum2);
								chregnum2 = chregnum2 - 1;
							}							
							
							tempPoint[chregnum2] = acPt3d;
						}
						else if (pointsNumber0 < chregnumber)
						{
							int insident = i - 1;
													
								while (insident < chregnumber1)
								{
									// For an open chain the freed last slot is cleared, and its
									// per-region record, if present, is replaced by an empty
									// Xrecord.
									if (insident == chregnumber1 - 1)
									{
										if (lastAppStatus != "Замкнуть")
										{
											tempPoint[insident] = new Point3d();
											using (Transaction xrecTrans = trmgr.StartOpenCloseTransaction())
											{
												DBDictionary myDict1 = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);

												if (myDict1.Contains(xRecName + "-" + Convert.ToString(insident)))
												{
													Xrecord xRecTemp = new Xrecord();
													ResultBuffer rbXRecTemp = new ResultBuffer();
													xRecTemp.Data = rbXRecTemp;
													myDict1.SetAt(xRecName + "-" + Convert.ToString(insident), xRecTemp);
													xrecTrans.AddNewlyCreatedDBObject(xRecTemp, true);
												}

												xrecTrans.Commit();
											}
										}
									}
									else
									{
										tempPoint[insident] = tempPoint[insident + 1];
										RegionRecordManager.XRecReWrite(xRecName + "-" + Convert.ToString(insident + 1), xRecName + "-" + Convert.ToString(insident));
										RegionRecordManager.ChangeRegion(xRecName + "-" + Convert.ToString(insident), insident);
									}
									insident = insident + 1;
								}
						}
						
						using (Transaction xrecTrans = trmgr.StartOpenCloseTransaction())
                        {
                            try
                            {
                                DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
                                Xrecord xRecTemp = new Xrecord();
                                ResultBuffer rbXRecTemp = new ResultBuffer();

                                int innercounter = 0;
								
								// On the first rewrite after a deletion the array is shortened by
								// one and one point fewer is written. vertexRemoved ensures this
								// happens only once.
								if (pointsNumber0 < chregnumber && vertexRemoved == 0)
								{
									innercounter = chregnumber1 - 1;
									System.Array.Resize(ref tempPoint, tempPoint.Length - 1);
									vertexRemoved = 1;
								}
								else
								{
									innercounter = chregnumber1;
								}
								
								int pointcounter = 0;
								while (pointcounter < innercounter)
								{
									rbXRecTemp.Add(new TypedValue((int)DxfCode.XCoordinate, tempPoint[pointcounter]));
									pointcounter = pointcounter + 1;
								}

                                xRecTemp.Data = rbXRecTemp;
                                myDict.SetAt(xRecName + "-0", xRecTemp);
                                xrecTrans.AddNewlyCreatedDBObject(xRecTemp, true);
                                xrecTrans.Commit();
                            }
                            catch (System.Exception ex)
                            {
                                acEd.WriteMessage("a problem occurred because " + ex.Message);
                            }
                        }

                    }
                    // After the shrink, tempPoint has chregnumber1-1 entries, so the pass that
                    // would index the last slot is skipped by ending the loop here.
                    if (i == chregnumber1 - 1 && vertexRemoved == 1) i = chregnumber1;
                    i = i + 1;
                }
				// The stored region count follows the change: plus one after an insertion, minus
				// one after a deletion.
				if (pointsNumber0 > chregnumber)
				{
				RegionRecordManager.ChangeRegionsNumber("fensysHandle", regionsnumber + 1);
				}
				else if (pointsNumber0 < chregnumber)
				{
				RegionRecordManager.ChangeRegionsNumber("fensysHandle", regionsnumber - 1);
				}
			}
			
			if (regionsnumber != 0)
				{
				using (Transaction xrecTrans = trmgr.StartOpenCloseTransaction())
				{
					DBDictionary myDict = (DBDictionary)xrecTrans.GetObject(acEd.Document.Database.NamedObjectsDictionaryId, OpenMode.ForRead);
					if(myDict.Contains("fensysHandle"))
					{
						ObjectId pEntId;
						pEntId= myDict.GetAt("fensysHandle");   
						Xrecord xRecEnt = null;
						xRecEnt =(Xrecord) xrecTrans.GetObject(pEntId, OpenMode.ForRead);
						var tpairs = xRecEnt.Data.AsArray();					
						regionsnumber = Convert.ToInt16(tpairs[3].Value);
					}
					xrecTrans.Commit();
				}				
			}
			

        }
		
		/// <summary>
		/// Diagnostic command: prints the XData of the region block under the picked point, 20
		/// values as text and then 15 points.
		/// </summary>
		[CommandMethod("ChRB")]
		public void ChRB()
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
			
            PromptPointResult acPtResult;
            PromptPointOptions acPtOps = new PromptPointOptions("");
			PromptSelectionResult selectionAll = null;
			ResultBuffer rez = new ResultBuffer();

			acPtOps.Message = "\nУкажите участок: ";
            acPtResult = acDoc.Editor.GetPoint(acPtOps);
            Point3d pnt = acPtResult.Value;
            acPtOps.Message = null;

            if(acPtResult.Status == PromptStatus.Cancel)
            {
                return;
            }
			
			// Unlike RunFensysCommand, the window is built from the raw pick without a UCS
			// transform.
			selectionAll = acEd.SelectCrossingWindow(
            new Point3d(pnt.X+2, pnt.Y+2, 0),
            new Point3d(pnt.X-2, pnt.Y-2, 0));

			if(selectionAll.Status == PromptStatus.OK)
			{
			    using(Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
				{
					var objIds = selectionAll.Value.GetObjectIds();
					if (objIds.Length == 0)
					{
						Application.ShowAlertDialog("Не выбран объект!");
						return;
					}
					var ent = acTrans.GetObject(objIds[0], OpenMode.ForWrite);
					var blockTable = (BlockTable)acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);
					
					var br = ent as BlockReference;
					if (br != null)
					{					
						var btr = (BlockTableRecord)acTrans.GetObject(br.BlockTableRecord, OpenMode.ForRead);
						
						// Derives the region number from the block name: "Reg3-Name" splits on '-'
						// to "Reg3", then on 'g' to "3", giving the application name "Region3".
						string btrName = btr.Name;
						string[] btrNameArr = btrName.Split('-');
						string[] btrNameArr1 = btrNameArr[0].Split('g');
						string xDataKeyRegion = btrNameArr1.Length > 1 ? btrNameArr1[1] : "";
						string xDataKey1 = "Region" + xDataKeyRegion;

                        rez = btr.GetXDataForApplication(xDataKey1);
                        if (rez == null && btr.GetXDataForApplication(xDataKey1+"-ViK")!=null)
                        {
                            rez = btr.GetXDataForApplication(xDataKey1+"-ViK");
                        }
                        else if (rez == null && btr.GetXDataForApplication(xDataKey1 + "-ViK") == null)
                        {
                            Application.ShowAlertDialog("Result Buffer текущего участка пуст!");
							return;
                        }
						
						var tpairs = rez.AsArray();
						
						int counter = 0;
						string resstr = "";
						// Items 0–19 print as text; items 20–34 are cast to points, which covers
						// items 20 and 30 that RunFensysCommand reads as a region's start and end.
						while (counter < 20)
						{
							resstr = Convert.ToString(tpairs[counter].Value);
							acEd.WriteMessage("\n" + resstr);
							counter = counter + 1;
						}
						while (counter - 20 < 15)
						{
							acEd.WriteMessage("\n" + ((Point3d)tpairs[counter].Value).ToString());
							counter = counter + 1;
						}
					}
					else
					{
						Application.ShowAlertDialog("Выбранный объект не является блоком!");
						return;
					}
				
					acTrans.Commit();
				}
			}
        }

		/// <summary>
		/// Set by RunFensysCommand and read by acPolyMod; it is null until a rebuild on this
		/// instance has drawn a polyline.
		/// </summary>
		private Autodesk.AutoCAD.DatabaseServices.Polyline acPoly = null;
		// Обработчик, подписанный EdGr: StEv вызывается на другом экземпляре и снимает именно его
		private static EventHandler acPolyModHandler;
    }
}
