/*
 * Holds one menu entry's title, clickability (true by default) and child entries (initially
 * empty), and raises its click event on request.
 */
using System.Collections.Generic;

namespace JaldeRix
{    
    public class MenuBarMenuItem
    {
        public delegate void MenuBarMenuItemClicked();
        public event MenuBarMenuItemClicked MenuBarMenuItemClickedEvent;
        public string Title { get; set; }
        public List<MenuBarMenuItem> SubItems { get; set; }
        public bool CanClick { get; set; }

        public MenuBarMenuItem()
        {
            this.CanClick = true;
            this.SubItems = new List<MenuBarMenuItem>();
        }

        /// <summary>
        /// The result tells the caller whether any handler was subscribed to act on the click.
        /// </summary>
        public bool Clicked()
        {
            if (MenuBarMenuItemClickedEvent != null) { MenuBarMenuItemClickedEvent(); return true; }
            return false;
        }
    }
}
