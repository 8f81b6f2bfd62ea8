/*
 * Reads a nested pick in the active AutoCAD drawing, highlights the picked path and derives two
 * values from the block names along it. pstnCall returns its results through its ref parameters,
 * which it resets first. The caller therefore gets 0 and an empty name when the pick is not OK,
 * has fewer than three containers, or the third path entry has no block name.
 */
using System;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;

namespace pstn
{
    public sealed class Start
    {
        public static void pstnCall(PromptNestedEntityResult rs, ref int pstnEndNumber, ref string ent2BlockName)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            pstnEndNumber = 0;
            string ent1BlockName = "";
            ent2BlockName = "";

            // Three or more containers give array2 at least four entries, so indexes 0 to 3 below
            // exist.
            if (rs.Status == PromptStatus.OK && rs.GetContainers().Length >= 3)
            {
                ObjectId[] array = rs.GetContainers();
                ObjectId PickId = rs.ObjectId;
                int result = array.Length;
                // array2 holds the containers in reversed order, with the picked entity in the
                // last slot, forming the chain FullSubentityPath takes.
                ObjectId[] array2 = new ObjectId[result + 1];
                for (int i = 0; i < result; i++)
                {
                    ObjectId value = (ObjectId)array.GetValue(result - i - 1);
                    array2.SetValue(value, i);
                }

                array2.SetValue(PickId, result);

                // A Null subentity makes the path refer to whole entities.
                SubentityId subId = new SubentityId(SubentityType.Null, new System.IntPtr());

                FullSubentityPath path1 = new FullSubentityPath(array2, subId);
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    ObjectId objId1 = (ObjectId)array2.GetValue(0);
                    Entity ent1 = (Entity)tr.GetObject(objId1, OpenMode.ForRead);
                    ent1.Highlight(path1, false);

                    ObjectId objId3 = (ObjectId)array2.GetValue(2);
                    Entity ent3 = (Entity)tr.GetObject(objId3, OpenMode.ForRead);
                    ObjectId objId4 = (ObjectId)array2.GetValue(3);
                    Entity ent4 = (Entity)tr.GetObject(objId4, OpenMode.ForRead);

                    // BlockName is the name of the block that owns the entity.
                    ent1BlockName = ent3.BlockName;

                    if(ent1BlockName == "")
                    {
                        tr.Commit();
                        return;
                    }
                    ent2BlockName = ent4.BlockName;
                    // If array2[3] has no owner block name, the name comes from array2[4] instead.
                    if(ent2BlockName == "")
                    {
                        ObjectId objId5 = (ObjectId)array2.GetValue(4);
                        Entity ent5 = (Entity)tr.GetObject(objId5, OpenMode.ForRead);
                        ent2BlockName = ent5.BlockName;
                    }
                    tr.Commit();
                }

                string[] list1 = ent1BlockName.Split('-');

                // Example: "ABC12-X" splits to "ABC12", loses three characters to become "12", and
                // yields 13.
                pstnEndNumber = Convert.ToInt16(list1[0].Remove(0, 3)) + 1;
            }
        }
    }
}
