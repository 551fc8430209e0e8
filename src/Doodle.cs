using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle {
    /// <summary>
    /// Owns one drawing: a tree of worlds, to step between when zooming past the limits, and a
    /// shape list in draw order. Later entries are drawn on top and are hit-tested first.
    /// </summary>
    internal class Doodle {
        private const float STAMP_SIZE = 192.0f;
        private BasicEffect  effect;
        private SpriteBatch  batch;
        private bool startscreen;
        private World rootworld;
        private World startworld;
        public string Name {
            get { return name; }
            set { name = value; }
        }
        private string name;
        public bool Saved {
            get { return saved; }
            set { saved = value; }
        }
        private bool saved;
        private World world;
        private Mapping mapping;
        private Color? zoomcolor;
        private int zoomstartid;
        private List<Shape> shapes;
        private List<UndoItem> undolist;
        private List<UndoItem> redolist;
        private Cursor cursor;
        private Shape drawshape = null;
        private Freedraw drawline = null;
        private Shape selected = null;
        private Vector2 dragfrom;
        private float rotation;
        private float rotatespeed;
        private float selectedscale;
        private ColorSelector colorselector;
        private bool colorselect;
        private StampSelector stampselector;
        private bool stampselect;

        public Doodle(bool startscreen) {
            // Must be set before Init, which builds the cursor in demo mode from it.
            this.startscreen = startscreen;
            Init();
            world = startworld = rootworld = new World(null, Mapping.Start);
            if (startscreen)
                StartLine(CursorPos);
        }

        public Doodle(BinaryReader reader) {
            // Init comes first because Load appends to the list Init creates.
            Init();
            Load(reader);
            world = startworld;
        }

        public bool StartScreen { get { return startscreen; } }

        private void Init() {
            effect = new BasicEffect(Global.graphics.GraphicsDevice);
            effect.TextureEnabled = false;
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = true;
            effect.World = Matrix.Identity;
            batch = new SpriteBatch(Global.graphics.GraphicsDevice);
            saved = true;
            mapping = Mapping.Start;
            shapes = new List<Shape>();
            undolist = new List<UndoItem>();
            redolist = new List<UndoItem>();
            cursor = new Cursor(startscreen);
            drawshape = null;
            drawline = null;
            colorselector = new ColorSelector();
            stampselector = new StampSelector();
        }

        public void ReInit() {
            colorselector.ReInit();
            stampselector.ReInit();
        }

        public void ShowColors() {
            colorselect = true;
            stampselect = false;
        }

        public void ShowStamps() {
            colorselect = false;
            stampselect = true;
        }

        public void Update() {
            cursor.Update(startscreen);
            if (!startscreen)
                UpdateControls();
            else {
                //update mapping
                mapping.scale *= 1.005f;
                // On the start screen drawshape is never null: the constructor started a line, and
                // StartLine always sets one.
                drawshape.Add(CursorPos, LineWidth);
                // Long freehand lines are split into pieces of length 2048, each linked to the
                // previous one.
                if (drawline != null && drawline.Length >= 2048)
                    StartLine(CursorPos);
                float ALPHA = 0.5f;
                // Each face button drops a soft circle into its own quarter of the screen.
                if (Input.AnyPadHit(Input.Button.A, true, true))
                    CreateCircle((float)(Math.PI * 0.75), (float)(Math.PI * 1.25), new Color(0, ALPHA, 0, ALPHA));
                if (Input.AnyPadHit(Input.Button.B, true, true))
                    CreateCircle((float)(Math.PI * 0.25), (float)(Math.PI * 0.75), new Color(ALPHA, 0, 0, ALPHA));
                if (Input.AnyPadHit(Input.Button.X, true, true))
                    CreateCircle((float)(Math.PI * -0.75), (float)(Math.PI * -0.25), new Color(0, 0, ALPHA, ALPHA));
                if (Input.AnyPadHit(Input.Button.Y, true, true))
                    CreateCircle((float)(Math.PI * -0.25), (float)(Math.PI * 0.25), new Color(ALPHA, ALPHA, 0, ALPHA));
            }
            // Zoomed out below half scale: move up to the parent world, creating a new root above
            // the top world when needed. The mapping is converted into parent coordinates, and an
            // unused world is dropped as we leave it.
            if (mapping.scale < 0.5f) {
                if (world.Parent == null) {
                    rootworld = new World(null, Mapping.Start);
                    world.SetParent(rootworld, Mapping.MaxZoom);
                    rootworld.AddChild(world);
                }
                World parent = world.Parent;
                mapping = world.Pos.MoveFrom(mapping);
                if (!world.Used)
                    parent.RemoveChild(world);
                world = parent;
                // This runs after world has changed, so the shape in progress is finished and a
                // fresh line continues in the new world.
                if (drawshape != null)
                    StartLine(CursorPos);
                FindBackgroundColor();
            }
            if (mapping.GoneWrong()) {
                // The reverse step: enter an existing child under the view, or create one that
                // starts at Mapping.Start.
                World child = world.MoveToChild(mapping);
                if (child == null) {
                    child = new World(world, mapping);
                    world.AddChild(child);
                    mapping = Mapping.Start;
                }
                else
                    mapping = child.Pos.MoveInto(mapping);
                world = child;
                FindBackgroundColor();
                if (drawshape != null)
                    StartLine(CursorPos);
            }
            if (Tutorials.SeenTutorial(Tutorials.Tutorial.Zoom) != null && mapping.scale > 64.0f)
                Tutorials.LaunchTutorial(Tutorials.Tutorial.Tools);
        }

        /// <summary>
        /// Soft background circle for the start screen. Index 0 puts it behind every shape, and it
        /// gets no undo entry. With a screen height of 720 it lands 216 to 288 pixels from the
        /// centre, with a radius of 144 on both axes.
        /// </summary>
        private void CreateCircle(float minangle, float maxangle, Color color) {
            float angle = minangle + (maxangle - minangle) * Global.RndFloat();
            float dist = Global.screenHeight *    0.3f + Global.screenHeight * 0.1f * Global.RndFloat();
            Vector2 screencentre = Global.centreScreen + Global.AngleDistToVector(angle, dist);
            Vector2 centre = mapping.ScreenToWorld(screencentre);
            Vector2 screenedge = screencentre + new Vector2(Global.screenHeight * 0.2f);
            Vector2 edge = mapping.ScreenToWorld(screenedge);
            Shape shape = new CircleFill(world, centre, color, true);
            shape.Add(edge, 0.0f);
            shape.Finish();
            shapes.Insert(0, shape);
        }

        private void UpdateControls() {
            //cursor
            if (!colorselect && !stampselect)
                UpdateCursor();

            //tool selector
            bool toolsavailable = (drawshape == null && selected == null && !colorselect && !stampselect);
            // The selectors are locked while drawing, dragging or choosing a colour or stamp.
            WidthSelector.Update(!toolsavailable);
            ToolSelector.Update(!toolsavailable);

            //colorselector
            if (colorselect) {
                if (Input.ButtonHit(Input.Button.Select, true, true) || Input.ButtonHit(Input.Button.Back, true, true))
                    colorselect = false;
            }
            else if (stampselect) {
                if (Input.ButtonHit(Input.Button.Select, true, true) || Input.ButtonHit(Input.Button.Back, true, true))
                    stampselect = false;
            }
            else if (toolsavailable) { //only if we're not drawing, dragging, or doing anything
                if (Input.ButtonHit(Input.Button.ToolOptions, true, true)) {
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.Stamp)
                        stampselect = true;
                    else if (ToolSelector.CurrentTool != ToolSelector.Tool.Select)
                        colorselect = true;
                }
                if (Input.ButtonHit(Input.Button.Undo, true, true))
                    Undo();
                if (Input.ButtonHit(Input.Button.Redo, true, true))
                    Redo();
            }
            colorselector.Update(colorselect, cursor.Pos);
            stampselector.Update(stampselect, cursor.Pos);

            //mapping
            if (!colorselect && !stampselect) {
                Vector2 vel = Input.Thumbstick(false) * 10.0f;
                vel.Y = -vel.Y;
                mapping.centre += mapping.ScreenVectorToWorld(vel);
                if (Input.ButtonHit(Input.Button.PanUp, true, false))
                    mapping.centre.Y -= mapping.ScreenDistToWorld(10.0f);
                if (Input.ButtonHit(Input.Button.PanDown, true, false))
                    mapping.centre.Y += mapping.ScreenDistToWorld(10.0f);
                if (Input.ButtonHit(Input.Button.PanLeft, true, false))
                    mapping.centre.X -= mapping.ScreenDistToWorld(10.0f);
                if (Input.ButtonHit(Input.Button.PanRight, true, false))
                    mapping.centre.X += mapping.ScreenDistToWorld(10.0f);
                if (selected == null) {
                    Vector2 vec = cursor.Pos - Global.centreScreen;
                    float   scale = Input.ScaleChange;
                    // Shifting the centre to the cursor before scaling and back after keeps the
                    // world point under the cursor fixed. While a shape is being drawn, zoom is
                    // about the screen centre instead.
                    if (drawshape == null)
                        mapping.centre += mapping.ScreenVectorToWorld(vec);
                    mapping.scale *= scale;
                    if (drawshape == null)
                        mapping.centre -= mapping.ScreenVectorToWorld(vec);
                }
            }
        }

        /// <summary>
        /// Searches top-down for a shape in a world two or more levels up that covers the current
        /// branch. pt is tempworld's centre taken one level further up. A hit becomes the clear
        /// colour, and Draw skips it and every shape below it. With none, zoomcolor is null and
        /// zoomstartid -1.
        /// </summary>
        private void FindBackgroundColor() {
            zoomcolor = null;
            zoomstartid = -1;
            for (int id = shapes.Count - 1; id >= 0; id--) {
                for (World tempworld = world; tempworld.Parent != null && tempworld.Parent.Parent != null; tempworld = tempworld.Parent)
                    if (shapes[id].World == tempworld.Parent.Parent) {
                        Vector2 pt = tempworld.Parent.Pos.MoveFrom(tempworld.Pos.centre);
                        Color?  color = shapes[id].GetColorAtPos(pt);
                        if (color != null) {
                            zoomcolor = color.Value;
                            zoomstartid = id;
                            return;
                        }
                    }
            }
        }

        private void UpdateCursor() {
            //rotation for selected shape
            if (selected != null || ToolSelector.CurrentTool == ToolSelector.Tool.Stamp) {
                if (Input.ButtonHit(Input.Button.RotateLeft, true, false)) {
                    // Held rotate buttons ramp the speed by 0.001 per update to 0.05 radians per
                    // update, reached after 50 updates; releasing stops rotation at once.
                    if ((rotatespeed -= 0.001f) < -0.05f)
                        rotatespeed = -0.05f;
                }
                else if (Input.ButtonHit(Input.Button.RotateRight, true, false)) {
                    if ((rotatespeed += 0.001f) > 0.05f)
                        rotatespeed = 0.05f;
                }
                else
                    rotatespeed = 0.0f;
                rotation += rotatespeed;
            }

            //dragging
            if (selected != null) {
                // The selected shape's scale is kept between 1/16 and 16.
                selectedscale *= Input.ScaleChange;
                if (selectedscale > 16.0f)
                    selectedscale = 16.0f;
                if (selectedscale < 0.0625f)
                    selectedscale = 0.0625f;
                if (Input.ButtonHit(Input.Button.NextWidth, true, true))
                    MoveBack();
                if (Input.ButtonHit(Input.Button.PrevWidth, true, true))
                    MoveForward();
                if (Tutorials.SeenTutorial(Tutorials.Tutorial.Select) != null)
                    Tutorials.LaunchTutorial(Tutorials.Tutorial.Transform1);
                if (Tutorials.SeenTutorial(Tutorials.Tutorial.Transform1) != null)
                    Tutorials.LaunchTutorial(Tutorials.Tutorial.Transform2);
                // Moving back or forward may have reordered shapes since selection. The pending
                // ChangeShape entry therefore gets the current index, so undo removes from there
                // and reinserts the pre-edit copy at its old index.
                if (Input.ButtonHit(Input.Button.Draw, false, false)) {
                    undolist[undolist.Count - 1].fromid = shapes.IndexOf(selected);
                    selected.Transform(SelectedTransform, selectedscale, rotation);
                    selected = null;
                    rotation = 0.0f;
                }
                // While a shape is selected, nothing can be drawn or deleted.
                return;
            }

            //start drawing a new shape
            if (drawshape == null && Input.ButtonHit(Input.Button.Draw, true, true)) {
                saved = false;
                if (ToolSelector.CurrentTool == ToolSelector.Tool.Select) { //select
                    int id = ShapeAtPoint(cursor.Pos);
                    if (id != -1) {
                        Shape real = shapes[id];
                        Shape copy = real.DeepClone();
                        CreateUndo(new UndoItem(UndoItem.Type.ChangeShape, copy, id, id));
                        Mapping view = real.World.CurrentView.Value;
                        // Measured in the shape's own world, which need not be the current one.
                        dragfrom = view.ScreenToWorld(cursor.Pos);
                        rotation = 0.0f;
                        selectedscale = 1.0f;
                        selected = real;
                    }
                }
                else if (ToolSelector.CurrentTool == ToolSelector.Tool.Freedraw)  //freedraw
                    StartLine(CursorPos);
                else {
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.Polygon) //polygon
                        drawshape = new Polygon(world, CursorPos, LineColor);
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.Line) //line
                        drawshape = new Line(world, CursorPos, LineColor, LineWidth);
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.RectangleFill) //rectangle fill
                        drawshape = new RectangleFill(world, CursorPos, LineColor);
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.RectangleOutline) //rectangle outline
                        drawshape = new RectangleOutline(world, CursorPos, LineColor, LineWidth);
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.CircleFill) //circle fill
                        drawshape = new CircleFill(world, CursorPos, LineColor, false);
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.CircleOutline) //circle outline
                        drawshape = new CircleOutline(world, CursorPos, LineColor, LineWidth);
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.Text) // Text
                        drawshape = new Text(world, CursorPos, LineColor, 16.0f / mapping.scale);
                    if (ToolSelector.CurrentTool == ToolSelector.Tool.Stamp) { //stamp
                        // 192 pixels times ScreenScale, converted to world units, so a new stamp
                        // matches the on-screen preview at any zoom.
                        float stampsize = Global.ScreenScale * STAMP_SIZE / mapping.scale;
                        drawshape = new Stamp(world, StampName, CursorPos, stampsize, rotation);
                    }
                }
            }

            //continue drawing
            if (drawshape != null) {
                if (drawshape.CheckFinish()) { //finish
                    drawshape.Finish();
                    if (drawshape.Valid) {
                        shapes.Add(drawshape);
                        // Only valid shapes are kept. The undo entry removes the shape at its
                        // index, the last one.
                        CreateUndo(new UndoItem(UndoItem.Type.RemoveShape, null, shapes.Count - 1, -1));
                        if (Tutorials.SeenTutorial(Tutorials.Tutorial.Draw) != null && shapes.Count >= 2)
                            Tutorials.LaunchTutorial(Tutorials.Tutorial.Zoom);
                    }
                    drawshape = drawline = null;
                }
                else { //add next point
                    if (Tutorials.SeenTutorial(Tutorials.Tutorial.Tools) != null && ToolSelector.CurrentTool == ToolSelector.Tool.Line)
                        Tutorials.LaunchTutorial(Tutorials.Tutorial.Line);
                    if (Tutorials.SeenTutorial(Tutorials.Tutorial.Tools) != null && (ToolSelector.CurrentTool == ToolSelector.Tool.CircleFill ||
                                                                                     ToolSelector.CurrentTool == ToolSelector.Tool.CircleOutline))
                        Tutorials.LaunchTutorial(Tutorials.Tutorial.Circle);
                    if (Tutorials.SeenTutorial(Tutorials.Tutorial.Tools) != null && (ToolSelector.CurrentTool == ToolSelector.Tool.RectangleFill ||
                                                                                     ToolSelector.CurrentTool == ToolSelector.Tool.RectangleOutline))
                        Tutorials.LaunchTutorial(Tutorials.Tutorial.Square);
                    if (Tutorials.SeenTutorial(Tutorials.Tutorial.Tools) != null && ToolSelector.CurrentTool == ToolSelector.Tool.Polygon)
                        Tutorials.LaunchTutorial(Tutorials.Tutorial.Polygon);
                    drawshape.Add(CursorPos, LineWidth);
                    if (drawline != null && drawline.Length >= 2048)
                        StartLine(CursorPos);
                }
            }

            //delete
            if (Input.ButtonHit(Input.Button.Delete, true, true)) {
                // With a controller, delete works only under the Select tool; with a mouse, any
                // tool deletes.
                if (!Input.Controller || ToolSelector.CurrentTool == ToolSelector.Tool.Select) {
                    int id = ShapeAtPoint(cursor.Pos);
                    if (id != -1) {
                        Shape shape = shapes[id];
                        saved = false;
                        shapes.Remove(shape);
                        // zoomstartid indexes shapes, so it is recomputed after any removal.
                        FindBackgroundColor();
                        CreateUndo(new UndoItem(UndoItem.Type.AddShape, shape, -1, id));
                    }
                }
            }
        }

        private int ShapeAtPoint(Vector2 pt) {
            for (int id = shapes.Count - 1; id >= 0; id--)
                if (shapes[id].PointInShape(pt, 4.0f))
                    return id;
            return -1;
        }

        private void StartLine(Vector2 pos) {
            // Any shape in progress is finished here, not only freehand lines.
            if (drawshape != null) {
                drawshape.Finish();
                if (drawshape.Valid) {
                    shapes.Add(drawshape);
                    CreateUndo(new UndoItem(UndoItem.Type.RemoveShape, null, shapes.Count - 1, -1));
                }
            }
            drawshape = drawline = new Freedraw(world, drawline, pos, LineColor, LineWidth);
        }

        private void MoveBack() {
            Rect rect = selected.TransformedBound(SelectedTransform);
            int start = shapes.IndexOf(selected);
            do {
                start--;
            }
            while (start >= 0 && !rect.Overlaps(shapes[start].Bound));
            if (start >= 0) {
                shapes.Remove(selected);
                shapes.Insert(start, selected);
            }
        }

        private void MoveForward() {
            Rect rect = selected.TransformedBound(SelectedTransform);
            int start = shapes.IndexOf(selected);
            do {
                start++;
            }
            while (start < shapes.Count && !rect.Overlaps(shapes[start].Bound));
            if (start < shapes.Count) {
                // Removing first shifts later shapes down by one. Selected at 2 with the overlap
                // at 5: the overlap moves to 4, and inserting at 5 puts the selection directly
                // above it.
                shapes.Remove(selected);
                shapes.Insert(start, selected);
            }
        }

        private void CreateUndo(UndoItem item) {
            undolist.Add(item);
            // A new action makes the redo history invalid.
            redolist.Clear();
        }

        public void Undo() {
            UndoAction(undolist, redolist);
            FindBackgroundColor();
            saved = false;
        }

        public void Redo() {
            UndoAction(redolist, undolist);
            FindBackgroundColor();
            saved = false;
        }

        /// <summary>
        /// Pops the newest entry, applies it and pushes its inverse onto the other list, so undo
        /// and redo share one routine.
        /// </summary>
        private void UndoAction(List<UndoItem> from, List<UndoItem> to) {
            if (from.Count == 0)
                return;
            UndoItem item = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            if (item.type == UndoItem.Type.RemoveShape) {
                Shape shape = shapes[item.fromid];
                shapes.RemoveAt(item.fromid);
                UndoItem invert = new UndoItem(UndoItem.Type.AddShape, shape, -1, item.fromid);
                to.Add(invert);
            }
            if (item.type == UndoItem.Type.AddShape) {
                shapes.Insert(item.toid, item.shape);
                UndoItem invert = new UndoItem(UndoItem.Type.RemoveShape, null, item.toid, -1);
                to.Add(invert);
            }
            if (item.type == UndoItem.Type.ChangeShape) {
                // The inverse holds the current, edited object with the indices swapped, so redo
                // swaps it back.
                UndoItem invert = new UndoItem(UndoItem.Type.ChangeShape, shapes[item.fromid], item.toid, item.fromid);
                to.Add(invert);
                shapes.RemoveAt(item.fromid);
                shapes.Insert(item.toid, item.shape);
                item.shape.Finish();
            }
        }

        public void Draw() {
            int id = 0;
            //set mappings
            rootworld.ClearView();
            world.SetView(mapping);

            //get background color
            Color background = Color.White;
            if (zoomcolor != null) {
                background = zoomcolor.Value;
                id = zoomstartid + 1;
            }
            // A non-freehand shape in this world or the parent whose size exceeds the limit is not
            // drawn as geometry. If it covers the view centre, its colour becomes the clear colour
            // and everything at or below it is skipped.
            for (int i = shapes.Count - 1; i >= id; i--)
                if (TooBig(shapes[i])) {
                    Vector2 pos = mapping.centre;
                    if (shapes[i].World == world.Parent)
                        pos = world.Pos.MoveFrom(pos);
                    Color? color = shapes[i].GetColorAtPos(pos);
                    if (color != null) {
                        background = color.Value;
                        id = i + 1;
                        break;
                    }
                }

            //draw the down level
            Global.graphics.GraphicsDevice.Clear(background);
            // Clockwise culling relies on the shapes' consistent winding.
            Global.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
            effect.Projection = Global.projection;
            // Reset every frame because the stamp preview overwrites effect.World.
            effect.World = Matrix.Identity;
            while (id < shapes.Count) {
                Matrix transform = Matrix.Identity;
                if (selected == shapes[id])
                    transform = SelectedTransform;
                shapes[id++].Draw(effect, transform);
            }
            if (drawshape != null)
                drawshape.Draw(effect, Matrix.Identity);
            if (ToolSelector.CurrentTool == ToolSelector.Tool.Stamp && !stampselect) {
                float stampsize = Global.ScreenScale * STAMP_SIZE / mapping.scale;
                effect.View = mapping.GetView();
                effect.World = Global.CreateTransform(CursorPos, stampsize, rotation);
                effect.CurrentTechnique.Passes[0].Apply();
                Svg.stamps[StampName].Draw();
            }

            colorselector.Draw();
            stampselector.Draw();

            // With a controller, the cursor is hidden while a selector is open.
            if (!Input.Controller || (!colorselect && !stampselect)) {
                batch.Begin();
                cursor.Draw(batch);
                batch.End();
            }

            batch.Begin();
            ToolSelector.Draw(batch);
            WidthSelector.Draw(batch);
            batch.End();
        }

        private bool TooBig(Shape shape) {
            float limit = 40000000.0f;
            if (!(shape is Freedraw)) {
                if (shape.World != world && shape.World != world.Parent)
                    return false;
                float size = shape.Size * shape.World.CurrentView.Value.scale;
                return size > limit;
            }
            return false;
        }

        private Matrix SelectedTransform {
            get {
                Mapping view = selected.World.CurrentView.Value;
                Vector2  dragto = view.ScreenToWorld(cursor.Pos);
                Matrix transform = Matrix.Identity;
                // Moves the grab point to the origin, rotates, scales, moves it back, then follows
                // the cursor. The shape pivots about where it was grabbed: grabbed at (10,10) with
                // the cursor at (15,10), it turns there and shifts 5 along X.
                transform.Translation -= new Vector3(dragfrom, 0.0f);
                transform *= Matrix.CreateRotationZ(rotation);
                transform *= Matrix.CreateScale(selectedscale);
                transform.Translation += new Vector3(dragfrom, 0.0f);
                transform.Translation += new Vector3(dragto - dragfrom, 0.0f);
                return transform;
            }
        }

        private Vector2 CursorPos { get { return mapping.ScreenToWorld(cursor.Pos); } }
        /// <summary>
        /// Selector width is in screen pixels; converting to world units keeps the same on-screen
        /// thickness at any zoom.
        /// </summary>
        private float LineWidth { get { return mapping.ScreenDistToWorld(Global.ScreenScale * WidthSelector.Width); } }
        private Color LineColor { get { return colorselector.Color; } }
        private string StampName { get { return stampselector.Stamp; } }

        public void Load(BinaryReader reader) {
            rootworld = new World(reader, null);
            // Ids written by Save come from AssignIds after the world tree is written, and Load
            // repeats AssignIds after reading it. Both sides must number the same tree
            // identically.
            rootworld.AssignIds();
            int startid = reader.ReadInt32();
            startworld = rootworld.GetWorldFromId(startid);
            int numShapes = reader.ReadInt32();
            // Each record is a world id, a shape type, then the shape's own data.
            for (int i = 0; i < numShapes; i++) {
                int id = reader.ReadInt32();
                World shapeworld = rootworld.GetWorldFromId(id);
                ShapeType type = (ShapeType)reader.ReadInt32();
                Shape shape = null;
                if (type == ShapeType.Shape) shape = new Shape(shapeworld, reader);
                if (type == ShapeType.Freedraw) shape = new Freedraw(shapeworld, reader);
                if (type == ShapeType.Stamp) shape = new Stamp(shapeworld, reader);
                if (type == ShapeType.Text) shape = new Text(shapeworld, reader);
                if (shape != null) {
                    shape.Finish();
                    shapes.Add(shape);
                }
            }
        }

        public void Save(BinaryWriter writer) {
            rootworld.Save(writer);
            rootworld.AssignIds();
            writer.Write(startworld.Id);
            writer.Write(shapes.Count);
            for (int i = 0; i < shapes.Count; i++) {
                writer.Write(shapes[i].World.Id);
                shapes[i].Save(writer);
            }
            saved = true;
        }
    }
}
