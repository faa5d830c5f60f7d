/*
 * Keeps an ordered list of menu widgets and passes each Update and Draw call to every widget in
 * the order they were added. A later widget is therefore drawn after, and over, an earlier one.
 * The getters find widgets by comparing ToString with a full type name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GardaRix
{
    public class Menu
    {
        #region Variables
        
        //Location of a widget where input is processed.
        //This is done in the order in which the theyre added
        List<IMenuWidget> m_widgets;

        #endregion

        public Menu()
        {
            m_widgets = new List<IMenuWidget>();
        }

        /// <summary>
        /// Null widgets are dropped. A widget added twice stays twice and is called twice per pass.
        /// </summary>
        public void Add(IMenuWidget widget)
        {
            if (widget != null)
            {
                m_widgets.Add(widget);
            }
        }

        public void Update(GameTime gameTime)
        {
            foreach (IMenuWidget widget in m_widgets)
            {
                widget.Update(gameTime);
            }
        }

        public void Draw(GameTime gameTime)
        {
            foreach (IMenuWidget widget in m_widgets)
            {
                widget.Draw(gameTime);
            }
        }

        /// <summary>
        /// Returns the first widget whose ToString equals GardaRix.MenuWidget_Menu, or null. This
        /// works only while ToString gives the full type name, the object default.
        /// </summary>
        public MenuWidget_Menu GetMenuWidget()
        {
            foreach (IMenuWidget widget in m_widgets)
            {
                if (String.Compare("GardaRix.MenuWidget_Menu", widget.ToString()) == 0)
                {
                    return (MenuWidget_Menu)widget;
                }
            }

            return null;
        }

        /// <summary>
        /// index counts text widgets only, from zero. With Background, Text, Menu, Text, index 1
        /// returns the second Text; too few text widgets gives null.
        /// </summary>
        public MenuWidget_Text GetTextWidget(int index)
        {
            int i = 0;
            foreach (IMenuWidget widget in m_widgets)
            {
                if (String.Compare("GardaRix.MenuWidget_Text", widget.ToString()) == 0)
                {
                    if (i == index)
                        return (MenuWidget_Text)widget;
                    else i++;
                }
            }

            return null;
        }
    }
}
