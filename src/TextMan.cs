/*
 * Looks up display strings by label and draws or measures text in which a brace token such as {g}
 * stands for a glyph from the button symbol font. When alignment flags are given, DrawText calls
 * MeasureText first. It then walks the string, drawing each plain run with the caller's font and
 * each token with Global.buttonfont, and advances the position along the text direction after each
 * piece. MeasureText follows the same parsing, so the two must stay in step for alignment to come
 * out right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InfiniteDoodle
{
    static class TextMan
    {
        /// <summary>
        /// Bit flags that can be combined; the horizontal and vertical bits are tested separately,
        /// and Centred sets both centre bits.
        /// </summary>
        public enum DrawFlags
        {
            None     = 0,
            HorCentre = 1,
            HorRight = 2,
            VerCentre = 4,
            VerBottom = 8,
            Centred = HorCentre | VerCentre
        }

        static Dictionary<string,string> table;

        /// <summary>
        /// Values may hold {x} tokens, which DrawText renders as button symbols, and \n line
        /// breaks; Add rejects a duplicate label, which would make this static constructor throw.
        /// </summary>
        static TextMan()
        {
            // The table of all used language labels mapped to language strings
            table = new Dictionary<string, string>();
            table.Add("INFINITE_DOODLE","Infinite Doodle");
            table.Add("PRESS_START","Press START");
            table.Add("RESUME","Resume");
            table.Add("UNLOCK_FULL_GAME","Unlock Full Game");
            table.Add("NEW_DOODLE","New Doodle");
            table.Add("LOAD_DOODLE","Load Doodle");
            table.Add("SAVE_DOODLE","Save Doodle");
            table.Add("CONTROLS","Controls");
            table.Add("OPTIONS","Options");
            table.Add("CREDITS","Credits");
            table.Add("RETURN_TITLE","Return to title");
            table.Add("QUIT","Quit");
            table.Add("FULL_GAME_ONLY","Full game\n   only");
            table.Add("DOODLE_SAVED","Doodle saved.");
            table.Add("UNABLE_TO_SAVE","Unable to save.");
            table.Add("ENTER_FILENAME","Enter filename.");
            table.Add("ALREADY_EXISTS","already exists, overwrite it?");
            table.Add("CANNOT_ACCESS_MU","Unable to access memory unit");
            table.Add("SELECT_FILE","Select file");
            table.Add("DELETE_FILE","Press {g} to delete");
            table.Add("UNABLE_TO_LOAD","Unable to load.");
            table.Add("DOODLE_UNSAVED","Current doodle not saved, continue?");
            table.Add("DELETE_DOODLE","Delete doodle, are you sure?");
            table.Add("ENTER_TEXT","Enter text");
            table.Add("YES","Yes");
            table.Add("NO","No");
            table.Add("OK","OK");
            table.Add("CODING/DESIGN","Coding/Design");
            table.Add("MUSIC","Music");
            table.Add("INSPIRED","Inspired by Infinite Sketchpad");
            table.Add("SVG","SVG images provided by");
            table.Add("MOVE_CURSOR","Move\ncursor");
            table.Add("ROTATE_LEFT","Rotate\n left");
            table.Add("ROTATE_RIGHT","Rotate\n right");
            table.Add("ZOOM_OUT","Zoom\n out");
            table.Add("ZOOM_IN","Zoom\n  in");
            table.Add("UNDO","Undo");
            table.Add("REDO","Redo");
            table.Add("COLOR_SELECT","Select color\nSelect stamp\nDelete object");
            table.Add("DRAW","Draw\\Select");
            table.Add("SELECT_TOOL","Left,Right - Select tool\nUp,Down - Adjust line width\nUp,Down - Change draw order of selected shape");
            table.Add("TUT_00","Welcome to Infinite Doodle!");
            table.Add("TUT_01","Use {a} to move the cursor and {h} to draw");
            table.Add("TUT_02","Pan with {c} or zoom in and out with {l} & {m}");
            table.Add("TUT_03","Select different tools by pressing left and right on {b}");
            table.Add("TUT_04","Adjust the line width by pressing up and down on {b}");
            table.Add("TUT_05","Select a different line color with {j}");
            table.Add("TUT_06","Undo with {g} and redo with {i}");
            table.Add("TUT_07","Use this tool to pick up shapes with {h} or delete them with {j}");
            table.Add("TUT_08","Move a selected shape with {a}");
            table.Add("TUT_09","Rotate a shape with {n} & {k} or scale with {l} & {m}");
            table.Add("TUT_10","Lock a line to a 45 degree angle by holding {n} or {k}");
            table.Add("TUT_11","Make a circle by holding {n} or {k}");
            table.Add("TUT_12","Make a square by holding {n} or {k}");
            table.Add("TUT_13","Stamps are colorful pictures you can place in your doodle");
            table.Add("TUT_14","Select a different stamp with {j} or rotate them with {n} & {k}");
            table.Add("TUT_15","Press {h} twice quickly to finish a polygon");
            table.Add("TUT_16","This lets you write text into your doodle.");
        }

        public static string GetText(string label)
        {
            // Unknown labels give null rather than throwing, so callers must handle a missing
            // entry.
            if (table.ContainsKey(label))
                return table[label];
            else
                return null;
        }

        public static string RemoveUnsupportedChars(SpriteFont font, string str)
        {
            for (int ch = 0; ch < str.Length; ch++)
            {
                if (!font.Characters.Contains(str[ch]))
                {
                    // Stepping ch back after the removal makes the loop recheck the character that
                    // slid into this slot; e.g. removing the unsupported second character of a
                    // three-character string next checks the former third character at index 1.
                    str = str.Remove(ch--, 1);
                }
            }
            return str;
        }

        public static void DrawText(SpriteFont font, SpriteBatch batch, string text, Vector2 pos, Color color, float angle, Vector2 scale, DrawFlags flags)
        {
            // Setting every channel to the text's alpha gives white at the same opacity, so symbol
            // glyphs are not tinted by the text colour but still fade with it.
            Color ccol = new Color(color.A,color.A,color.A,color.A);
            SpriteFont symbolfont = Global.buttonfont;

            if (flags != DrawFlags.None)
            {
                // The full size, symbols included, is measured so the start point can be shifted
                // before anything is drawn.
                Vector2 size = MeasureText(font, text, scale);

                // Horizontal alignment moves the start against the writing direction (angle + π/2
                // is used for advancing), by half the width for centre or the whole width for
                // right.
                if ((flags & DrawFlags.HorCentre) != 0)
                    pos += Global.AngleDistToVector(angle - MathHelper.PiOver2, size.X / 2.0f);
                if ((flags & DrawFlags.HorRight) != 0)
                    pos += Global.AngleDistToVector(angle - MathHelper.PiOver2, size.X);
                // Vertical alignment shifts along the angle direction itself, by half or all of
                // the measured height.
                if ((flags & DrawFlags.VerCentre) != 0)
                    pos += Global.AngleDistToVector(angle, size.Y / 2.0f);
                if ((flags & DrawFlags.VerBottom) != 0)
                    pos += Global.AngleDistToVector(angle, size.Y);
            }

            int ofs;

            do
            {
                // A token is three characters: '{', one symbol character, then one more that is
                // skipped, so "Press {g} to delete" draws "Press ", the g symbol, then " to
                // delete".
                ofs = text.IndexOf('{');

                if (ofs != -1)
                {
                    string substr = text.Substring(0, ofs);
                    Vector2 size = font.MeasureString(substr) * scale;
                    batch.DrawString(font, substr, pos, color, angle, Vector2.Zero, scale, SpriteEffects.None, 0);
                    pos += Global.AngleDistToVector(angle + MathHelper.PiOver2, size.X);

                    Vector2 cpos = pos;
                    string symbch = text[ofs + 1].ToString();
                    // The character o stands for a blank symbol and is drawn as a space in the
                    // symbol font.
                    if (symbch == "o")
                        symbch = " ";

                    // Symbols are measured at the same scale as the text; the vertical shift below
                    // changes screen Y only and does not rotate with angle.
                    Vector2 csize = symbolfont.MeasureString(symbch) * scale;
                    // Custom symbol font needs a shift down to be vertically centred, sigh.
                    cpos.Y += (128 * scale.Y - csize.Y) / 2;

                    batch.DrawString(symbolfont, symbch, cpos, ccol, angle, Vector2.Zero, scale, SpriteEffects.None, 0);
                    pos += Global.AngleDistToVector(angle + MathHelper.PiOver2, csize.X);

                    // Drops the text up to and including the token so the loop continues with the
                    // rest; a string with no '{' falls straight through to the final draw.
                    text = text.Substring(ofs + 3);
                }
            } while (ofs != -1);
            
            // Whatever follows the last token, or the whole string if there were none, is drawn
            // last.
            batch.DrawString(font, text, pos, color, angle, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        public static Vector2 MeasureText(SpriteFont font, string text, Vector2 scale)
        {
            // Must parse tokens exactly as DrawText does, including the o-to-space rule, or
            // aligned text is misplaced.
            SpriteFont symbolfont = Global.buttonfont;

            Vector2 size = Vector2.Zero;
            int ofs;
            Vector2 textsize;
            do
            {
                ofs = text.IndexOf('{');
                if (ofs != -1)
                {
                    string substr = text.Substring(0, ofs);
                    textsize = font.MeasureString(substr) * scale;
                    // Widths add up across pieces while the height is that of the tallest piece;
                    // e.g. runs 40 and 20 wide around a 30 wide symbol give a width of 90.
                    size.X += textsize.X;
                    if (textsize.Y > size.Y)
                        size.Y = textsize.Y;

                    string symbch = text[ofs + 1].ToString();
                    if (symbch == "o")
                        symbch = " ";

                    Vector2 csize = symbolfont.MeasureString(symbch) * scale;
                    size.X += csize.X;
                    if (csize.Y > size.Y)
                        size.Y = csize.Y;

                    text = text.Substring(ofs + 3);
                }
            } while (ofs != -1);

            textsize = font.MeasureString(text) * scale;
            size.X += textsize.X;
            if (textsize.Y > size.Y)
                size.Y = textsize.Y;
            
            return size;
        }
    }
}
