/*
 * Forms a tree of nested worlds, each placed inside its parent by a Mapping. SetView pushes views
 * one level up and one level down, ids are numbered depth first, and Save and Load walk the tree
 * in the same pre-order of mapping, then child count, then children. Constructing a child doesn't
 * register it with the parent; AddChild does that.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.IO;

namespace InfiniteDoodle
{
    class World
    {
        int id;
        World parent;
        Mapping pos; //Position of this world inside of parent world
        Mapping? currentview;
        public int Id { get { return id; } }
        public World Parent { get { return parent; } }
        List<World> children;
        public Mapping Pos { get { return pos; } }
        public Mapping? CurrentView { get { return currentview; } }
        bool used;
        public bool Used { get { return used; } set { used = value; } }

        public World(World parent, Mapping pos)
        {
            children = new List<World>();
            SetParent(parent, pos);
        }
        public World(BinaryReader reader, World parent)
        {
            children = new List<World>();
            this.parent = parent;
            Load(reader);
        }
        public void SetParent(World parent, Mapping pos)
        {
            this.parent = parent;
            this.pos = pos;
        }
        public void AddChild(World world)
        {
            children.Add(world);
        }
        public void RemoveChild(World world)
        {
            children.Remove(world);
        }
        public World MoveToChild(Mapping mapping)
        {
            for (int i = 0; i < children.Count; i++)
            {
                Vector2 dif = (mapping.centre - children[i].pos.centre);
                float dist = (dif * children[i].pos.scale).Length();
                // Distance is measured in the child's units, and the first child within 16384
                // wins; null means none qualified.
                if (dist < 16384)
                {
                    mapping = children[i].pos.MoveInto(mapping);
                    return children[i];
                }
            }
            return null;
        }
        public void ClearView()
        {
            currentview = null;
            for (int i = 0; i < children.Count; i++)
            {
                children[i].ClearView();
            }
        }
        public void SetView(Mapping view)
        {
            currentview = view;
            if (parent != null)
            {
                // Only the direct parent and children receive a converted view; grandparents and
                // deeper levels keep theirs.
                Mapping parentview = pos.MoveFrom(view);
                parent.currentview = parentview;
            }

            for (int i = 0; i < children.Count; i++)
            {
                Mapping childview = children[i].pos.MoveInto(view);
                // Children whose converted scale is 0.01 or below keep their previous view, so
                // calling ClearView first leaves them null.
                if (childview.scale > 0.01f)
                {
                    children[i].currentview = childview;
                }
            }
        }
        public void AssignIds()
        {
            int id = 0;
            AssignId(ref id);
        }
        void AssignId(ref int id)
        {
            // Pre-order numbering with a shared counter; for example, a root with children A
            // (holding A1) and B gives root 0, A 1, A1 2, B 3.
            this.id = id;
            for (int i = 0; i < children.Count; i++)
            {
                id++;
                children[i].AssignId(ref id);
            }
        }
        public World GetWorldFromId(int id)
        {
            // Depth-first search; returns null when no world in this subtree has the id.
            if (this.id == id)
                return this;
            for (int i = 0; i < children.Count; i++)
            {
                World res = children[i].GetWorldFromId(id);
                if (res != null)
                    return res;
            }
            return null;
        }

        public void Load(BinaryReader reader)
        {
            // The root's own mapping is read too, mirroring Save.
            pos.Load(reader);
            int childcount = reader.ReadInt32();
            for (int i = 0; i < childcount; i++)
            {
                children.Add(new World(reader, this));
            }
        }
        public void Save(BinaryWriter writer)
        {
            pos.Save(writer);
            writer.Write(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                children[i].Save(writer);
            }
        }
    }
}
