/*
 * Sub-menu contract: Update returns false when the menu should close.
 */
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    internal interface ISubMenu
    {
        bool Update();
        void Draw(SpriteBatch batch);
    }
}
