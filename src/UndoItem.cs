/*
 * Records one undoable edit: its kind, the shape involved, and two world ids, fromid and toid.
 */
using System;

namespace InfiniteDoodle
{
    class UndoItem
    {
        public enum Type { RemoveShape, AddShape, ChangeShape };
        public Type type;
        public Shape shape;
        public int fromid;
        public int toid;
        public UndoItem(Type type, Shape shape, int fromid, int toid)
        {
            this.type = type;
            this.shape = shape;
            this.fromid = fromid;
            this.toid = toid;
        }
    }
}
