/*
 * Lets the user pick, by moving the cursor, which of four orientations a block reference takes
 * around a fixed base point, drawing a live preview as they go. DragMe starts the drag with the
 * block to preview. During the drag, Sampler reads the cursor and sets keyBO to a quadrant from 1
 * to 4, and WorldDraw draws a rotated, scaled and mirrored copy of the block for that quadrant.
 * keyBO and appStatus are shared between the callbacks and are handed back to the caller through
 * DragMe's out parameters after the drag ends.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.LayerManager;

namespace ViK
{
    public class MyViKJig : DrawJig
    {
        /// <summary>
        /// Last cursor position accepted by Sampler, in world coordinates; Sampler compares against
        /// it so only real cursor moves trigger a redraw.
        /// </summary>
        public Point3d _point;
        private Point3d m_basePoint0;
        private double m_lBlock;
        private double m_oldAngle;
        private int m_region;
        private double m_pWidth;
        private string m_blockNameTrim;
        private double m_scaleX1;

        ObjectId _blockId = ObjectId.Null;

        DBObject m_obj;

        /// <summary>
        /// Handed back to the caller as appSt; Sampler overwrites it with "Завершить" when the user
        /// cancels or picks that keyword, so the caller can tell a normal finish from an exit.
        /// </summary>
        string appStatus = "Продолжить";

        /// <summary>
        /// Starts at 1, so a preview drawn before the first sample uses the right-upper
        /// orientation.
        /// </summary>
        int keyBO = 1; //1- право-верх; 2 - лево-верх; 3 - лево низ; 4 - право низ;
        int keyBO_old = 0; //1- право-верх; 2 - лево-верх; 3 - лево низ; 4 - право низ;
        /// <summary>
        /// Stores the placement data the preview needs: base point, block length, rotation angle,
        /// the width that splits left from right, the block name that picks the mirroring rules,
        /// and the X/Y scale.
        /// </summary>
        public MyViKJig(Point3d basePoint, double lBlock, DBObject obj, double oldAngle, int region, double pWidth, string blockNameTrim, double scaleX1)
        {
            m_basePoint0 = basePoint;
            m_lBlock = lBlock;
            m_obj = obj;
            m_oldAngle = oldAngle;
            m_region = region;
            m_pWidth = pWidth;
            m_blockNameTrim = blockNameTrim;
            m_scaleX1 = scaleX1;
        }

        /// <summary>
        /// The block id has to be set before ed.Drag runs, because WorldDraw builds its preview
        /// reference from _blockId on every frame.
        /// </summary>
        public PromptResult DragMe(ObjectId i_blockId, out string appSt, out int keyBaseOrientation)
        {
            _blockId = i_blockId;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptResult pr = ed.Drag(this);
            appSt = appStatus;
            keyBaseOrientation = keyBO;
            return pr;
        }

        /// <summary>
        /// Called repeatedly during the drag; each call gets one point, or ends the drag, and
        /// reports whether the preview must be redrawn.
        /// </summary>
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Matrix3d ucs = ed.CurrentUserCoordinateSystem;
            Matrix3d ucsinv = ucs.Inverse();

            JigPromptPointOptions opts = new JigPromptPointOptions();
            string strMsg = "\nУкажите ориентацию ВиК или [Завершить]:";
            string strKeyw = "Завершить";
            opts.SetMessageAndKeywords(strMsg, strKeyw);

            opts.Keywords.Default = "Завершить";
            // An empty Enter is accepted here, and "Завершить" is also the default keyword.
            opts.UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates;
            opts.BasePoint = m_basePoint0;
            opts.UseBasePoint = true;
            PromptPointResult res;

            res = prompts.AcquirePoint(opts);

            // Escape and the "Завершить" keyword both end the jig as canceled, with appStatus
            // marking that the user chose to stop.
            if (res.Status == PromptStatus.Cancel)
            {
                appStatus = "Завершить";
                return SamplerStatus.Cancel;
            }
            else if (res.Status == PromptStatus.Keyword)
            {
                if (res.StringResult.ToUpper() == "ЗАВЕРШИТЬ")
                {
                    appStatus = "Завершить";
                    return SamplerStatus.Cancel;
                }
            }

            Point3d point3d = res.Value;
            // The acquired point is transformed with the UCS matrix, so the quadrant tests below
            // are done in world coordinates against m_basePoint0.
            point3d = point3d.TransformBy(ucs);


            // Picks the quadrant from the cursor offset. X is split at half of m_pWidth and Y at
            // zero, and ties go to the first test that matches. For example, with pWidth 200 and
            // base (0,0): (150,0) gives 1, (100,50) gives 1, (50,-10) gives 3 and (150,-10) gives
            // 4.
            if (point3d.X - m_basePoint0.X >= (m_pWidth / 2) && point3d.Y - m_basePoint0.Y >= 0)
            {
                keyBO = 1;
            }
            else if (point3d.X - m_basePoint0.X <= (m_pWidth / 2) && point3d.Y - m_basePoint0.Y >= 0)
            {
                keyBO = 2;
            }
            else if (point3d.X - m_basePoint0.X <= (m_pWidth / 2) && point3d.Y - m_basePoint0.Y <= 0)
            {
                keyBO = 3;
            }
            else if (point3d.X - m_basePoint0.X >= (m_pWidth / 2) && point3d.Y - m_basePoint0.Y <= 0)
            {
                keyBO = 4;
            }

            // keyBO is updated above even when the point is unchanged, but only a moved point
            // returns OK. Any status other than OK on a moved point ends the drag as canceled.
            if (point3d != _point)
            {
                _point = point3d;
                if (res.Status == PromptStatus.OK)
                {
                    return SamplerStatus.OK;
                }
                else
                {
                    return SamplerStatus.Cancel;
                }
            }
            return SamplerStatus.NoChange;
        }



        /// <summary>
        /// Rebuilds a temporary block reference on every frame instead of keeping one, so each
        /// frame starts from the unmirrored block and the mirrors are never stacked.
        /// </summary>
        protected override bool WorldDraw(WorldDraw draw)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Matrix3d ucs = ed.CurrentUserCoordinateSystem;
            Matrix3d ucsinv = ucs.Inverse();

            BlockReference br = new BlockReference(m_basePoint0, _blockId);

            // X and Y take m_scaleX1 while Z stays at 1.
            br.ScaleFactors = new Autodesk.AutoCAD.Geometry.Scale3d(m_scaleX1, m_scaleX1, 1); //установить масштаб для выносных

            // Vector straight up the world Z axis, used as the axis for rotating the block about
            // the base point by m_oldAngle.
            Autodesk.AutoCAD.Geometry.Vector3d p3d_10 = m_basePoint0.GetVectorTo(new Autodesk.AutoCAD.Geometry.Point3d(m_basePoint0.X, m_basePoint0.Y, m_basePoint0.Z + 10));
            br.TransformBy(Autodesk.AutoCAD.Geometry.Matrix3d.Rotation(m_oldAngle, p3d_10, m_basePoint0)); //повернуть по углу стены

            Autodesk.AutoCAD.Geometry.Point3d p0 = m_basePoint0;

            // сдвиг ВИК'а                           
            double du = m_lBlock / 2;
            Autodesk.AutoCAD.Geometry.Point3d p3d, p3d1;
            // p3d is the point at UCS X equal to half of m_lBlock and at the base point's UCS Y.
            // For example, with m_lBlock 600 it lies at UCS X 300.
            Autodesk.AutoCAD.Geometry.Point3d p = m_basePoint0.TransformBy(ucsinv);
            p = new Autodesk.AutoCAD.Geometry.Point3d(du, p.Y, 0);
            p3d = p.TransformBy(ucs);

            // Second point at the same UCS X but at Y 300, so ln2 runs along UCS Y. ln runs from
            // the base point to p3d, along UCS X.
            p = new Autodesk.AutoCAD.Geometry.Point3d(m_lBlock / 2, 300, 0);
            p3d1 = p.TransformBy(ucs);

            Autodesk.AutoCAD.Geometry.Line3d ln, ln2;
            // Mirroring across ln flips the preview top to bottom, and mirroring across ln2 flips
            // it left to right. Quadrant 3 applies both.
            ln = new Autodesk.AutoCAD.Geometry.Line3d(p0, p3d);
            ln2 = new Autodesk.AutoCAD.Geometry.Line3d(p3d, p3d1);

            // Each block name has its own set of flips. kViK flips for every quadrant. rvViK flips
            // only top to bottom, for quadrants 3 and 4. ovViK flips only left to right, for
            // quadrants 2 and 3. A name that matches none of the cases draws no preview.
            switch (m_blockNameTrim)
            {
                case "kViK":
                    switch (this.keyBO)
                    {
                        case 1:
                            draw.Geometry.Draw(br);
                            break;

                        case 2:
                            br.TransformBy(Matrix3d.Mirroring(ln2));
                            draw.Geometry.Draw(br);
                            break;

                        case 3:
                            br.TransformBy(Matrix3d.Mirroring(ln2));
                            br.TransformBy(Matrix3d.Mirroring(ln));
                            draw.Geometry.Draw(br);
                            break;

                        case 4:
                            br.TransformBy(Matrix3d.Mirroring(ln));
                            draw.Geometry.Draw(br);
                            break;
                    }
                    break;
                case "kViK_PBB":
                    switch (this.keyBO)
                    {
                        case 1:
                            draw.Geometry.Draw(br);
                            break;
                        case 2:
                            br.TransformBy(Matrix3d.Mirroring(ln2));
                            draw.Geometry.Draw(br);
                            break;
                        case 3:
                            br.TransformBy(Matrix3d.Mirroring(ln2));
                            br.TransformBy(Matrix3d.Mirroring(ln));
                            draw.Geometry.Draw(br);
                            break;
                        case 4:
                            br.TransformBy(Matrix3d.Mirroring(ln));
                            draw.Geometry.Draw(br);
                            break;
                    }
                    break;
                // Quadrants 1 and 2 look the same here: this block is never flipped left to right.
                case "rvViK":
                    switch (this.keyBO)
                    {
                        case 1:
                            draw.Geometry.Draw(br);
                            break;
                        case 2:
                            draw.Geometry.Draw(br);
                            break;
                        case 3:
                            br.TransformBy(Matrix3d.Mirroring(ln));
                            draw.Geometry.Draw(br);
                            break;
                        case 4:
                            br.TransformBy(Matrix3d.Mirroring(ln));
                            draw.Geometry.Draw(br);
                            break;
                    }
                    break;
                case "rvViK_PBB":
                    switch (this.keyBO)
                    {
                        case 1:
                            draw.Geometry.Draw(br);
                            break;
                        case 2:
                            draw.Geometry.Draw(br);
                            break;
                        case 3:
                            br.TransformBy(Matrix3d.Mirroring(ln));
                            draw.Geometry.Draw(br);
                            break;
                        case 4:
                            br.TransformBy(Matrix3d.Mirroring(ln));
                            draw.Geometry.Draw(br);
                            break;
                    }
                    break;
                // Quadrants 1 and 4 look the same here: this block is never flipped top to bottom.
                case "ovViK":
                    switch (this.keyBO)
                    {
                        case 1:
                            draw.Geometry.Draw(br);
                            break;
                        case 2:
                            br.TransformBy(Matrix3d.Mirroring(ln2));
                            draw.Geometry.Draw(br);
                            break;
                        case 3:
                            br.TransformBy(Matrix3d.Mirroring(ln2));
                            draw.Geometry.Draw(br);
                            break;
                        case 4:
                            draw.Geometry.Draw(br);
                            break;
                    }
                    break;
                case "ovViK_PBB":
                    switch (this.keyBO)
                    {
                        case 1:
                            draw.Geometry.Draw(br);
                            break;
                        case 2:
                            br.TransformBy(Matrix3d.Mirroring(ln2));
                            draw.Geometry.Draw(br);
                            break;
                        case 3:
                            br.TransformBy(Matrix3d.Mirroring(ln2));
                            draw.Geometry.Draw(br);
                            break;
                        case 4:
                            draw.Geometry.Draw(br);
                            break;
                    }
                    break;
            }

            // The reference is only drawn and never added to the database, so it is disposed after
            // each frame.
            br.Dispose();
            // keyBO_old keeps the orientation of the most recently drawn frame.
            if(keyBO != keyBO_old)
            {
                keyBO_old = keyBO;
            }
            return true;
        }
        
    }
}
