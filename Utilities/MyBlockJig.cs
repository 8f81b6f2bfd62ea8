/*
 * Lets the user drag out the end point of a segment from a base point while previewing a row of
 * block references laid along it. DragMe stores the block id and runs Editor.Drag, which calls
 * Sampler to read the cursor point or a keyword and WorldDraw to draw the preview. Sampler writes
 * the shared fields _point, currentDistance, currentAngle, keyBP and appStatus, and WorldDraw
 * reads the distance and angle. After the drag, DragMe returns the last point, a status string and
 * a direction code.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Drawing;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Utilities
{
    public class MyBlockJig : DrawJig
    {
        /// <summary>
        /// Last point Sampler accepted; DragMe hands it back as o_pnt.
        /// </summary>
        public Point3d _point;
        private ObjectId _blockId = ObjectId.Null;
        /// <summary>
        /// Only element 0 is read, as the prompt base point and as the centre of rotation for the
        /// preview.
        /// </summary>
        private Point3d[] m_basePoint;
        private double m_lBlock;
        private double currentDistance;
        private double currentAngle;
        private double m_oldAngle;
        /// <summary>
        /// A value of 2 or more offers the extra keywords. A value of exactly 1 leaves keyBP
        /// unchanged.
        /// </summary>
        private int m_region;
        /// <summary>
        /// One of "Продолжить", "Завершить", "Отменить" or "Замкнуть". Sampler changes it as
        /// keywords or a cancel arrive.
        /// </summary>
        private string appStatus = "Продолжить";
        /// <summary>
        /// Direction code from 1 to 4, chosen in Sampler from the azimuth quarter.
        /// </summary>
        private int keyBP;
        private DBObject m_obj;

        public MyBlockJig(Point3d[] basePoint, double lBlock, DBObject obj, double oldAngle, int region)
        {
            m_basePoint = basePoint;
            m_lBlock = lBlock;
            m_obj = obj;
            m_oldAngle = oldAngle;
            m_region = region;

            
        }

        public PromptResult DragMe(ObjectId i_blockId, out Point3d o_pnt, out string appSt, out int keyBasePoint)
        {
           
            _blockId = i_blockId;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptResult pr = ed.Drag(this);
            o_pnt = _point;
            // A segment shorter than one block cannot hold a block, so the user is told. A
            // still-continuing status is then switched to the finishing one so the caller stops.
            if (currentDistance < m_lBlock && appStatus == "Продолжить")
            {
                System.Windows.Forms.MessageBox.Show("Указанная длина участка \nменьше длины панели!", "Сообщение!", MessageBoxButtons.OK);
                appStatus = "Завершить";
            }  
            appSt = appStatus;

            keyBasePoint = keyBP;

            return pr;
        }

       
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The keyword list and default depend on m_region, so the options are rebuilt on every
            // sample.
            JigPromptPointOptions jigOpts = new JigPromptPointOptions(); // Credate prompt options object
                                                                         // Set options for prompt
            if(m_region >= 2)
            {
                jigOpts.SetMessageAndKeywords("\nУкажите конечную точку участка или [Замкнуть  / зАвершить / Отменить]:",
                    "Замкнуть зАвершить Отменить");

                jigOpts.Keywords.Default = "зАвершить";
            }
            else
            {
                jigOpts.SetMessageAndKeywords("\nУкажите конечную точку участка или [Завершить]:",
                    "Завершить");

                jigOpts.Keywords.Default = "Завершить";
            }
            
            jigOpts.UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates;

            // Set prompt base point to previous prompt point
            jigOpts.BasePoint = m_basePoint[0];

            
            jigOpts.UseBasePoint = true;
            // Get user input
            PromptPointResult result = prompts.AcquirePoint(jigOpts); 

            // A cancel is reported to the caller through appStatus, not only through the returned
            // PromptResult.
            if (result.Status == PromptStatus.Cancel)
            {
                appStatus = "Завершить";
                return SamplerStatus.Cancel;
            }

            if (result.Status == PromptStatus.Keyword)
            {
                // ToUpper makes the match ignore case, since the keywords are written in mixed
                // case such as "зАвершить".
                if(result.StringResult.ToUpper() == "ЗАВЕРШИТЬ")
                {
                    appStatus = "Завершить";
                    return SamplerStatus.Cancel;
                }
                else if (result.StringResult.ToUpper() == "ОТМЕНИТЬ")
                {
                    appStatus = "Отменить";

                    return SamplerStatus.Cancel;
                }
                else if (result.StringResult.ToUpper() == "ЗАМКНУТЬ")
                {
                    // Unlike the other keywords this one does not return here. Control falls
                    // through to the point handling below, and the final status check returns
                    // Cancel because the status is Keyword rather than OK.
                    appStatus = "Замкнуть";
                }

            }

            // Calc currentDistance in base coordinates 
            Point3d tempPoint = result.Value;

            // Distance from the base point decides how many blocks WorldDraw previews.
            currentDistance = tempPoint.DistanceTo(m_basePoint[0]);
            Vector3d vectorOx = m_basePoint[0].GetVectorTo(new Point3d(m_basePoint[0].X + 10, m_basePoint[0].Y, m_basePoint[0].Z));
            Vector3d vectorCurrent = m_basePoint[0].GetVectorTo(tempPoint);
            currentAngle = vectorCurrent.GetAngleTo(vectorOx, vectorCurrent);
            // A point below the base point gets 2π minus the measured angle, so the angle covers a
            // full turn.
            if(tempPoint.Y < m_basePoint[0].Y)
                currentAngle = 2*Math.PI - currentAngle;

            // Angle relative to the previous segment direction, wrapped into [0, 2π). For example,
            // with currentAngle π/4 and m_oldAngle 3π/2, the difference −5π/4 becomes 3π/4.
            double azimuth = currentAngle - m_oldAngle;

            if(azimuth < 0)
                azimuth += 2*Math.PI;
            

            // Check if it same with previose value 
            if (tempPoint == _point)
            {
                // Returning NoChange for an unchanged point stops the jig from redrawing for
                // nothing.
                return SamplerStatus.NoChange;
            }
            else
            {
                _point = tempPoint;

                if(m_region !=  1)
                {
                    // Quarters centred on 0, π/2, π and 3π/2 map to codes 1, 2, 3 and 4. The
                    // example azimuth 3π/4 falls in the range (π/4, 3π/4] and gives 2.
                    if(azimuth > 7 * Math.PI / 4 || azimuth <= Math.PI / 4)
                    {
                        keyBP = 1;
                    }
                    else if (azimuth > Math.PI / 4 && azimuth <= 3 *Math.PI / 4)
                    {
                        keyBP = 2;
                    }
                    else if (azimuth > 3 * Math.PI / 4 && azimuth <= 5 * Math.PI / 4)
                    {
                        keyBP = 3;
                    }
                    else
                    {
                        keyBP = 4;
                    }
                }
                
                if (result.Status == PromptStatus.OK)
                    return SamplerStatus.OK;
                else
                    return SamplerStatus.Cancel;
            }
        }
        // This function performs drawing of transient (temporal live) graphics
        protected override bool WorldDraw(WorldDraw draw)
        {


            // get current USC 
            Matrix3d ucs = Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            CoordinateSystem3d csStandard = ucs.CoordinateSystem3d;

            // Vector along +Z through the base point, used as the rotation axis.
            Vector3d oldYAxis = m_basePoint[0].GetVectorTo(new Point3d(m_basePoint[0].X, m_basePoint[0].Y, m_basePoint[0].Z + 10));

            // Whole blocks that fit in the distance. For a distance of 25 and a block length of
            // 10, the result is 2.
            int r = (int)Math.Floor(currentDistance / m_lBlock);
            int i = 1;

            // Do/while draws at least one block even when r is 0.
            do
            {
                // Copies are spaced one block length apart along X, then rotated by currentAngle
                // about the base point.
                Point3d point = new Point3d(m_lBlock * (i - 1), 0, 0);
                BlockReference block = new BlockReference(point, _blockId);

                block.TransformBy(Matrix3d.Rotation(currentAngle, oldYAxis, m_basePoint[0]));
                //Set draw color 
                draw.SubEntityTraits.Color = 1;
                // Draw the block
                draw.Geometry.Draw(block);
                // Each temporary reference is disposed once drawn, since it is never added to the
                // database.
                block.Dispose();
                i++;
            } while (i < r + 1);

            return true;
        }
    }
}
